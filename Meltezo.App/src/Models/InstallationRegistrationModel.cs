namespace Meltezo.App.Models
{
    /// <summary>
    /// What the push hub needs to reach this device.
    /// </summary>
    public class InstallationRegistrationModel
    {
        public string InstallationId { get; set; }

        public string PushChannel { get; set; }
    }
}
