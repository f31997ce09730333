using System;
using System.Linq;

namespace driver_config_common.src.Driver
{
    public static class GtinToProductIdParser
    {
        /// <summary>
        /// For example, GTIN 12345672529056 gives "2529" and returns 2529. A number with seven or
        /// fewer digits leaves an empty string, and the conversion throws.
        /// </summary>
        public static uint ToProductId(long gtin)
        {
            // PRODUCT-DB uses product codes as <material number: 4 digits><FD>
            // product code 2529<FD>56 --> 2529 = product id, 56 = default<FD>
            // other example
            // product code 2529<FE>52 --> 2529 = product id, 52 = FE<FE>
            //          
            // GTIN =  14chars: |  0123456   |   7..10    |     11...13       |
            //                  | GS1 prefix | product id | variant           |
            //
            // -> skip the first 7 digits, take the next 4, convert as number.
            // -> we are using this because the FD and FE do not bring any useful info,
            //    it mainly indicates whether the current setup is in the host or in the device.
            var product_id = Convert.ToUInt32(
                new string(
                    gtin.ToString()
                        .Skip(7).Take(4) // Product ID as CHARs
                        .ToArray())); // Product ID as number

            return product_id;
        }
    }
}
