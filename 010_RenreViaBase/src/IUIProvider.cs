namespace RenreVia.Base
{
    /// <summary>
    /// User interface services that models and plug-ins may use without knowing the window they
    /// run in.
    /// </summary>
    public interface IUIProvider
    {
        void ShowMessageBox(string message);
    }
}
