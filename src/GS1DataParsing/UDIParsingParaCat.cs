namespace NGUDIParsingCodec
{
    /// <summary>
    /// The UDI parsing DOM: the data set being edited and the scanner memory it takes
    /// </summary>
    public class UDIParsingParaCat
    {
        public UDIParsingParaCat(IUDIParsingGlobalData globalData, int memory)
        {
            GlobalData = globalData;
            Memory = memory;
        }

        /// <summary>
        /// The data set whose selections the FlexiScript builder compiles
        /// </summary>
        public IUDIParsingGlobalData GlobalData { get; }

        /// <summary>
        /// Memory available on the scanner, in bytes
        /// </summary>
        public int Memory { get; }

        public int TotalMemoryUsed { get; set; }
        public int MemoryUtilized { get; set; }
    }
}
