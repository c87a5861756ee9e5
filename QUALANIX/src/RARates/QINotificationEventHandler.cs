namespace RARates
{
    /// <summary>
    /// Handler of the progress notifications that the risk-adjustment calculators raise.
    /// </summary>
    public delegate void QINotificationEventHandler(object sender, QINotificationEventArgs e);
}
