using System.Data;

namespace GuavaData
{
    /* 
     * Description: This provider performs no processing.
     */
    class EmptyProvider : SqlProvider
    {
        public EmptyProvider()
            : base() {
        }

        /// <summary>
        /// Writes no text and returns no data, so a transaction passes through with no output.
        /// </summary>
        public override DataSet Process(Transaction t)
        {
            return null;
        }
    }
}
