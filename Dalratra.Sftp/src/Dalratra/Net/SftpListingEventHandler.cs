namespace Dalratra.Net {
    /// <summary>
    /// Delegate defining the events to occur during lisitngs.
    /// </summary>
    public delegate void SftpListingEventHandler(object sender, SftpListingEventArgs e);

}
