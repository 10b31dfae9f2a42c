/*
 * Immutable event data describing a device registration: a numeric device type plus device id,
 * device name and registration id strings, all set once by the constructor because every setter is
 * private.
 */
namespace TaltaTra.Ui.Helper
{
    using System;

    public class RegisterEventArgs : EventArgs
    {
        public RegisterEventArgs(int deviceType, string deviceId, string deviceName, string registrationId)
        {
            DeviceType = deviceType;
            DeviceId = deviceId;
            DeviceName = deviceName;
            RegistrationId = registrationId;
        }

        public int DeviceType { get; private set; }

        public string DeviceId { get; private set; }

        public string DeviceName { get; private set; }

        public string RegistrationId { get; private set; }
    }
}
