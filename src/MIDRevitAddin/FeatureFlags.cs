namespace MIDRevitAddin
{
    /// <summary>
    /// Every flag here is a compile-time constant, so changing one takes a rebuild. Code guarded by
    /// a flag that is false is still compiled, but the compiler can report it as unreachable. Flags
    /// without a summary are only described by their names.
    /// </summary>
    internal static class FeatureFlags
    {
        /// <summary>
        /// This flag has no summary. Its meaning comes only from where it is read.
        /// </summary>
        public const bool EnableEditMIDInstance = false;

        /// <summary>
        /// Feature flag to control design verification functionality
        /// Set to true to enable design verification commands
        /// </summary>
        public const bool enableDesignVerification = false;

        /// <summary>
        /// Feature flag to control non-blocking replace dialog skip
        /// </summary>
        public const bool enableNonblockingReplace = false;

        /// <summary>
        /// Feature flag to control CDP import functionality
        /// Set to true to enable CDP import in dev tools
        /// </summary>
        public const bool enableCDP = false;

        /// <summary>
        /// Feature flag to control BCD import functionality
        /// Set to true to enable BCD import in dev tools
        /// </summary>
        public const bool enableBCDImport = false;


        /// <summary>
        /// Feature flag to control RFO functionality in Revit
        /// Set to true to enable adding RFO to the dev tools
        /// </summary>
        public const bool enableRfoInRevit = false;


        /// <summary>
        /// Feature flag to control Free Form conversion to All Geometry functionality in Revit
        /// Set to true to enable Free Form conversion to All Geometry to the dev tools
        /// </summary>
        public const bool enableFreeFormConversionToAllGeometry = false;

        /// <summary>
        /// The summary at the end of this line documents wrapFamilyParametersInFormula below it,
        /// not enableRefPlaneCreation.
        /// </summary>
        public const bool enableRefPlaneCreation = false;        /// <summary>
                                                           /// Feature flag to control family parameter wrapping in formula functionality
                                                           /// Set to true to enable family parameter wrapping in formula
                                                           /// </summary>
        public const bool wrapFamilyParametersInFormula = false;

        /// <summary>
        /// Feature flag to control product browser functionality
        /// Set to true to enable product browser panel and windows functionality
        /// </summary>
        public const bool enableProductBrowser = false;

        /// <summary>
        /// Feature flag to control INDRFA in Revit functionality
        /// Set to true to enable INDRFA to the dev tools
        /// </summary>
        public const bool enableINDRFAInRevit = false;

        public const string segmentKey = "";

        /// <summary>
        /// Feature flag to control analytics
        /// Set to true to enable analytics
        /// </summary>
        public const bool enableAdpAnalytics = false;

        /// <summary>
        /// Feature flag to control Shared Parameter Standard functionality in Revit
        /// Set to true to enable Shared Parameter Standard
        /// </summary>
        public const bool enableSharedParameterStandard = false;

        /// <summary>
        /// Feature flag to control ElvoDor functionality
        /// Set to true to enable ElvoDor
        /// </summary>
        public const bool enableIndMcp = false;
    }
}
