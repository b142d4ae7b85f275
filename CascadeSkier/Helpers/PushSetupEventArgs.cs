/*
 * Carries one status message string, fixed when the event args are built.
 */
namespace CascadeSkier.Helpers
{
    public class PushSetupEventArgs
    {
        public PushSetupEventArgs(string s)
        {
            this.Text = s;
        }

        public string Text { get; private set; }
    }
}
