namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent
{
    /// <summary>
    ///     A named value attached to a business event
    /// </summary>
    public struct BusinessEventProperty
    {
        /// <summary>
        /// A default instance has a null Key and Value. BusinessEvent.GetPropertyValue returns that
        /// null Value for a missing key.
        /// </summary>
        public string Key { get; }

        public object Value { get; }

        /// <summary>
        ///     Creates a new event property
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public BusinessEventProperty(string key, object value)
        {
            Value = value;
            Key = key;
        }
    }
}
