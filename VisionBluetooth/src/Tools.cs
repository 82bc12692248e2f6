/*
 * Converts between plain integers and packed BCD, one decimal digit per nibble, so 42 becomes
 * 0x42.
 */
namespace VisionBluetooth
{
    class Tools
    {
        public static int ConvertToBcd(int number)
        {
            return (number / 10 * 16) + (number % 10);
        }

        public static int ConvertFromBcd(int number)
        {
            return ((number & 0xF0)/16 * 10) + (number & 0x0F);
        }
    }
}
