namespace Client.Core.Helpers
{
    /// <summary>
    /// What a form action runs from: Sender is the platform object (screen or view) that started
    /// it, handed on to the navigation it opens. It may be null.
    /// </summary>
    public class ActionContext
    {
        public ActionContext()
        {
        }

        public ActionContext(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }
}
