// Plain stand-in for the Windows Script Host COM type library, which `dotnet build` cannot
// import (there is no COM here): only the members that App.CreateDesktopShortcut calls.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }
}
