/*
 * Holds one shared MainWindowViewModel, created when the type initializes.
 */
namespace DalnoMex.SoftwareEC.V3.WPF.ViewModel
{
    public class MainWindowViewModel
    {
        public static MainWindowViewModel Instance { get; } = new MainWindowViewModel();
    }
}
