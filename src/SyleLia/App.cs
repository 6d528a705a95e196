/*
 * Opens the app's only window, a navigation page that starts at MainPage.
 */
namespace SyleLia
{
    public class App : Application
    {
        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new NavigationPage(new MainPage()));
        }
    }
}
