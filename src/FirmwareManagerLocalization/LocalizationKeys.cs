/*
 * Holds one constant for each text of the uploading process screen. Each value is a
 * slash-separated path below /FirmwareManager/UploadingProcess that names an entry in the
 * translation data.
 */
namespace FirmwareManager.Localizations
{
    /// <summary>
    /// Translation keys that the views name through x:Static.
    /// </summary>
    public static class LocalizationKeys
    {
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_ACTION = "/FirmwareManager/UploadingProcess/Action";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_BYTES = "/FirmwareManager/UploadingProcess/Bytes";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_HEADER = "/FirmwareManager/UploadingProcess/Header";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_REMAININGTIME = "/FirmwareManager/UploadingProcess/RemainingTime";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_SEGMENT = "/FirmwareManager/UploadingProcess/Segment";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_START = "/FirmwareManager/UploadingProcess/Start";
        public const string FIRMWAREMANAGER_UPLOADINGPROCESS_TIME = "/FirmwareManager/UploadingProcess/Time";
    }
}
