namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// Result of one QuickBooks list request: the status, and the record it returned.
    /// </summary>
    public class QBAPIResponse
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string QBRecordID { get; set; }
        public string EditSequence { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }

        /// <summary> "A" added, "U" updated, "Q" found by a query.
        /// </summary>
        public string APIType { get; set; }
    }
}
