namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// The service a characteristic's events are routed to.
    /// </summary>
    public class MessageRecipient
    {
        public string Name { get; set; }

        public string SerivceUUID { get; set; }
    }
}
