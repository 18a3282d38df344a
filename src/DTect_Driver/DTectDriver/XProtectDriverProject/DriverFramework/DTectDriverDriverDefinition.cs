/*
 * Gives the framework a new container for each hardware and the driver's identity:
 * Constants.DriverId, its name strings, version "1.0" and Constants.Product1 as its only product.
 */
using System;
using System.Collections.Generic;
using System.Security;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Definitions;

namespace DTectDriver
{
    public class DTectDriverDriverDefinition : DriverDefinition
    {
        protected override Container CreateContainer(
            Uri uri, 
            string userName, 
            SecureString password,
            ICollection<HardwareSetting> hardwareSettings)
        {
            // The URI, credentials and settings are not used here; the container is built from the
            // definition alone.
            return new DTectDriverContainer(this);
        }

        protected override DriverInfo CreateDriverInfo()
        {
            return new DriverInfo(
                Constants.DriverId, 
                "D-Tect", 
                "EVSATO", 
                "1.0",
                new [] { Constants.Product1 });
        }
    }
}
