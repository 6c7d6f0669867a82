namespace NGUDIParsingCodec
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// One UDI data set, as loaded from a UDIVersion node of UDICodec.xml
    /// </summary>
    public interface IUDIParsingGlobalData
    {
        UDIVersion Version { get; }
        UDIGlobalSettings GlobalSettings { get; }
        UDICommonFormats CommonFormats { get; }
        ObservableCollection<UDIStandard> UDIStandards { get; }
    }

    /// <summary>
    /// One UDI data set: its versions, global settings, common formats, standards and supported features
    /// </summary>
    public class UDIParsingGlobalData : IUDIParsingGlobalData
    {
        #region Constructor

        public UDIParsingGlobalData(UDIVersion version, UDIGlobalSettings globalSettings, UDICommonFormats commonFormats, ObservableCollection<UDIStandard> udiStandards,
                                    bool dateFormatting, bool dateSeperators, bool graiFormatting, bool measureFormatting, bool currencyFormatting)
        {
            Version = version;
            GlobalSettings = globalSettings;
            CommonFormats = commonFormats;
            UDIStandards = udiStandards;
            DateFormatting = dateFormatting;
            DateSeperators = dateSeperators;
            GRAIFormatting = graiFormatting;
            MeasureFormatting = measureFormatting;
            CurrencyFormatting = currencyFormatting;
        }

        #endregion

        #region Public Properties

        public UDIVersion Version { get; }
        public UDIGlobalSettings GlobalSettings { get; }
        public UDICommonFormats CommonFormats { get; }
        public ObservableCollection<UDIStandard> UDIStandards { get; }

        /// <summary>
        /// Supported features of this UDI version
        /// </summary>
        public bool DateFormatting { get; }
        public bool DateSeperators { get; }
        public bool GRAIFormatting { get; }
        public bool MeasureFormatting { get; }
        public bool CurrencyFormatting { get; }

        #endregion
    }

    /// <summary>
    /// The UDI version of a data set with the FlexiScript and building-block versions that compile it
    /// </summary>
    public class UDIVersion
    {
        public UDIVersion(string udiVersion, string flexiScriptVersion, string buildingBlocksVersion)
        {
            UdiVersion = udiVersion;
            FlexiScriptVersion = flexiScriptVersion;
            BuildingBlocksVersion = buildingBlocksVersion;
        }

        public string UdiVersion { get; }
        public string FlexiScriptVersion { get; }
        public string BuildingBlocksVersion { get; }
    }
}
