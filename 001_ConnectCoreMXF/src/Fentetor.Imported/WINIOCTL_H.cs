/*
 * Builds Windows I/O control codes the way the CTL_CODE macro does: device type in bits 16-31,
 * access in 14-15, function in 2-13 and method in 0-1.
 */
namespace Fentetor.Imported
{
    public class WINIOCTL_H
    {
        public static uint CTL_CODE(DeviceType DeviceType, uint Function, MethodType Method, AccessType Access)
        {
            // For example, FILE_DEVICE_HAL with function 1, buffered and any access, gives
            // 0x01010004.
            return ((uint)DeviceType << 16) | ((uint)Access << 14) | (Function << 2) | (uint)Method;
        }
    }

    // Other device types are cast from their numbers
    public enum DeviceType : uint
    {
        FILE_DEVICE_UNKNOWN = 0x0022,
        FILE_DEVICE_HAL = 0x0101,
        PARTIDRV = 0x8004,
        I2C = 0x8005
    }

    public enum MethodType : uint
    {
        METHOD_BUFFERED = 0
    }

    public enum AccessType : uint
    {
        FILE_ANY_ACCESS = 0
    }
}
