namespace CCCWrap
{
    /// <summary>
    /// A device model, known by the model code in byte 26 of the settings reply.
    /// </summary>
    public abstract class CCModel
    {
        // Indexed by model code.
        internal static readonly CCModel[] Models = { new Model.CY200(), new Model.CY300() };

        public abstract string Name();

        public static CCModel GetInstance(byte code)
        {
            if (code >= Models.Length)
                throw new NoDeviceException();
            return Models[code];
        }

        internal SettingGL Setting()
        {
            var setting = new SettingGL();
            setting.Model = this;
            return setting;
        }

        public Data Data()
        {
            return new Data();
        }
    }
}
