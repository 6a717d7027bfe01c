/*
 * Root navigation Shell that App puts in each window it creates.
 */
namespace munificence.MoblieApp;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
