namespace NGSolutionGlobals
{
    /// <summary>
    /// Enumerations shared by the UDI parsing codec and its FlexiScript builder
    /// </summary>
    public static class GlobalEnumerations
    {
        #region UDI Enumerations

        /// <summary>
        /// What a UDI parsing field stands for in a standard's output sequence
        /// </summary>
        public enum UDIFieldCategories
        {
            FIELD,
            FORMAT_MODIFIER,
            SEPERATOR
        }

        /// <summary>
        /// The numeric "type" attribute of a field in UDICodec.xml
        /// </summary>
        public enum UDIFieldType
        {
            DEFAULT_GS1 = 0,
            FORMATTED_DATE = 1,
            GRAI_COMPONENT = 2,
            PAUSE_SEPARATE = 3,
            MEASURE = 4,
            CURRENCY = 5
        }

        #endregion
    }
}
