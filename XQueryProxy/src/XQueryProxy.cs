/*
 * Runs an XQuery expression against one XML file registered under an alias, returning the result
 * as XML text, or the exception message if any step throws.
 */
using System;
using Microsoft.Xml.XQuery;

namespace XQueryProxy
{
	public interface IQuery
	{
		string Execute(string xmlFilePath, string alias, string queryExpr);
	}
	
	public class Query : IQuery
	{
		public Query()
		{
		}

		public string Execute(string xmlFilePath, string alias, string queryExpr)
		{
			string result;

			try
			{
				XQueryNavigatorCollection queryCollection = new XQueryNavigatorCollection();

				queryCollection.AddNavigator(xmlFilePath, alias);

				XQueryExpression query = new XQueryExpression(queryExpr);
				
				result = query.Execute(queryCollection).ToXml();
			}
			catch (Exception ex)
			{
				// Both outcomes return a plain string, so callers cannot tell an error message
				// from query output by type.
				result = ex.Message;
			}

			return result;
		}
	}
}
