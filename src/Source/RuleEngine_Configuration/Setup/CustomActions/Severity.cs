namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend
{
    public enum Severity
    {
        Information = 0,
        Warning = 1,
        Error = 2,
    }
}
