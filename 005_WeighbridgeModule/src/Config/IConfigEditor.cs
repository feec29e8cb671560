namespace WeighbridgeModule.Config
{
    /// <summary>
    /// A panel of the settings dialog (ConfigEditor). It edits the Settings / InstallationSettings objects it was
    /// given, which are the dialog's working copies.
    /// </summary>
    public interface IConfigEditor
    {
        /// <summary>
        /// Fills the controls from the settings; called each time the panel is shown.
        /// </summary>
        void LoadConfigVars();

        /// <summary>
        /// Writes the controls into the settings. With validate, an invalid value is reported to the user and
        /// false is returned, so the dialog keeps the panel open.
        /// </summary>
        bool SaveConfigVars(bool validate);
    }
}
