namespace Lorvolin.Bus.AdminConsole.AcSettingCtrl
{
    /// <summary>
    /// The devices' default credentials. The real defaults are not known here, so each is empty.
    /// </summary>
    public static class DevSettingData
    {
        #region const
        public const string USERID_DEFAULT_CAMERA = "";
        public const string PASSWORD_DEFAULT_CAMERA = "";
        public const string USERID_DEFAULT_HCM = "";
        public const string PASSWORD_DEFAULT_HCM = "";
        public const string USERID_DEFAULT_RECORDER = "";
        public const string PASSWORD_DEFAULT_RECORDER = "";
        public const string USERID_DEFAULT_OTHER = "";
        public const string PASSWORD_DEFAULT_OTHER = "";
        #endregion const
    }
}
