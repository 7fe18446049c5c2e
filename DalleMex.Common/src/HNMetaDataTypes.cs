namespace DalleMex.Common
{
    /// <summary>
    /// Constants used when reading or writing metadata from and to EDocs repositories.
    /// </summary>
    public struct HNMetaDataTypes
    {
        /// <summary>
        /// For EDOCs define value to boolean type
        /// </summary>
        public const string MDBoolean = "boolean";
        /// <summary>
        /// For EDOCs define value to int16 type
        /// </summary>
        public const string MDInt16 = "int16";
        /// <summary>
        /// For EDOCs define value to int32 type
        /// </summary>
        public const string MDInt32 = "int32";
        /// <summary>
        /// for EDOCs define value to int64 type
        /// </summary>
        public const string MDInt64 = "int64";
        /// <summary>
        /// for EDOCs define value to double type
        /// </summary>
        public const string MDDouble = "double";
        /// <summary>
        /// for EDOCs define value to datetime type
        /// </summary>
        public const string MDDateTime = "datetime";
        /// <summary>
        /// for EDOCs define value to string type
        /// </summary>
        public const string MDString = "string";
        /// <summary>
        /// for EDOCs define value to name type
        /// </summary>
        public const string MDName = "name";
        /// <summary>
        /// for EDOCs define value to reader type
        /// </summary>
        public const string MDReader = "reader";
        /// <summary>
        /// for EDOCs define value to author type
        /// </summary>
        public const string MDAuthor = "author";
        /// <summary>
        /// for EDOCs define value to decimal type
        /// </summary>
        public const string MDDecimal = "decimal";
        /// <summary>
        /// for EDOCs define value to currency type
        /// </summary>
        public const string MDCurrency = "currency";
        /// <summary>
        /// for EDOCs define value to float type
        /// </summary>
        public const string MDFloat = "float";

    }

}
