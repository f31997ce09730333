/*
 * Works out which driver modes may be transacted for a product and which may be edited from a
 * given mode. Both methods return Default plus at most one special mode, DualChannel or
 * TunableWhite. The exception is full parameter access, where every key of the product's mode
 * descriptions is returned.
 */
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver
{
    public class AvailableModeCalculator {

        /// <summary>
        /// AllParametersAccessible allows every mode that has a description. The dual-channel and
        /// tunable-white cases each pair their own mode with Default. Any other value throws.
        /// </summary>
        public IEnumerable<DriverMode> GetTransactableModes(ProductDescription productDescription, ParameterAccessibility parameterAccessibility)
        {
            if (parameterAccessibility == ParameterAccessibility.AllParametersAccessible)
            {
                return productDescription.ModeDescriptions.Keys;
            }

            if (parameterAccessibility == ParameterAccessibility.DualChannel)
            {
                return new[] { DriverMode.Default, DriverMode.DualChannel };
            }
            
            if (parameterAccessibility == ParameterAccessibility.TunableWhite)
            {
                return new[] { DriverMode.Default, DriverMode.TunableWhite };
            }

            throw new ArgumentOutOfRangeException("parameterAccessibility");
        }
        
        /// <summary>
        /// Any mode other than DualChannel or TunableWhite, Default included, yields only Default.
        /// Each of those two special modes is editable together with Default.
        /// </summary>
        public IEnumerable<DriverMode> GetEditableModes(DriverMode mode)
        {
            if (mode == DriverMode.DualChannel)
            {
                return new [] { DriverMode.Default, DriverMode.DualChannel};
            }
            if (mode == DriverMode.TunableWhite)
            {
                return new [] { DriverMode.Default, DriverMode.TunableWhite};
            }
            return new[] { DriverMode.Default };
        }
    }
}
