namespace Bravevia.IMotion.Component
{
    //
    // 摘要:
    //     Defines identifiers that indicate the reason that a form is being closed.
    public enum FormCloseReason
    {
        None,
        Close,
        Disconnect
    }
}
