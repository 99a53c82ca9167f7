[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BackEnd.Tests")]
