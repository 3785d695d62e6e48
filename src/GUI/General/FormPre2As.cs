using MaPSetup.GUI.Base;

namespace MaPSetup.GUI.General
{
    /// <summary>
    /// Kept in MpsGlobals.formPre2As; the base form with nothing more.
    /// </summary>
    public class FormPre2As : SettingsExtendedForm
    {
    }
}
