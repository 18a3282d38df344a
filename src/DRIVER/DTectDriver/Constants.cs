/*
 * Holds the fixed identifiers the driver reports to the platform: the product definition, the
 * driver id, and one Guid for each device input and output.
 */
using System;
using VideoOS.Platform.DriverFramework.Definitions;

namespace DTectDriver
{
    public static class Constants
    {
        public static readonly ProductDefinition Product1 = new ProductDefinition()
        {
            Id = new Guid("F9CD1945-DC74-4697-9573-207BCD845B70"),
            Name = "D-Tect Driver"
        };

        public static readonly Guid DriverId = new Guid("CEE2E969-771A-42D0-B223-57FE04BB9F4C");

        /// <summary>
        /// The input poller sends these four input ids as strings with each input event, so
        /// changing one changes which input the platform sees raising the event.
        /// </summary>
        public static readonly Guid TamperInput = new Guid("440d25ab-9440-4786-8719-789838833daa");
        public static readonly Guid TemperatureInput = new Guid("DCF4E734-4130-4FD0-8B57-F8A548169AC9");
        public static readonly Guid PirId = new Guid("C3DF27AE-ADD6-4D22-9BD4-5FFD1AC6C045");
        public static readonly Guid LowLightId = new Guid("7864370B-CD6E-425d-93EC-83DF9903A8DB");

        public static readonly Guid Output1Id = new Guid("09650E21-57DA-4DF7-912C-436BD513582B");
        public static readonly Guid Output2Id = new Guid("F1447D98-B9DA-4B3F-AF62-EB9153BBF4A0");
    }
}
