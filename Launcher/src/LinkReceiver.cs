/*
 * Passes received URLs to the main window through the application dispatcher, so the window is
 * touched on its own thread.
 */
using System.Windows;
using Launcher;

public sealed class LinkReceiver
{
    private MainWindow3 mainWindow;

    public LinkReceiver(MainWindow3 mainWindow)
    {
        this.mainWindow = mainWindow;
    }

    public async void receiveLink(string url)
    {
        await Application.Current.Dispatcher.InvokeAsync(() => mainWindow.OpenUrl(url));
    }
}
