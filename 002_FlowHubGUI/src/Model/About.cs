using System;
using System.Windows;

namespace FlowHubGUI.Model;

public class About
{
    public About()
    {
        var assemblyInfo = Application.ResourceAssembly.GetName();
        var version = assemblyInfo.Version;

        ApplicationName = assemblyInfo.Name;
        ApplicationVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        Company = $"Copyright {DateTime.Now.Year} Contoso Labs";
        Legal = "This is a paragraph of legal text which we want to display to the user.  All things said here are legally binding.  This is placeholder data for want we want to say in the about page.  Here is even more text to test how much we can fit on the page.";
    }

    public string ApplicationName { get; private set; }
    public string ApplicationVersion { get; private set; }
    public string Company { get; private set; }
    public string Legal { get; private set; }
}
