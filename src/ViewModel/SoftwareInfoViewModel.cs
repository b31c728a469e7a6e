using DalnoMex.SoftwareEC.V3.WPF.Models;

namespace DalnoMex.SoftwareEC.V3.WPF.ViewModel
{
    public class SoftwareInfoViewModel
    {
        /// <summary>
        /// The title that App settles at start; it also names the main window.
        /// </summary>
        public static string OutsideExeName { get; set; } = "";

        private static SoftwareInfoViewModel? _instance;

        /// <summary>
        /// Created on first use, which App makes only after it has set OutsideExeName.
        /// </summary>
        public static SoftwareInfoViewModel Instance => _instance ??= new SoftwareInfoViewModel();

        public SoftwareInfo CurrentSoftwareInfo { get; } = new SoftwareInfo { Title = OutsideExeName };
    }
}
