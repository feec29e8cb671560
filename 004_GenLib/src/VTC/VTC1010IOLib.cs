/*
 * Declares the native entry points in VTC1010_IO.dll that read ignition and car battery state,
 * drive the watchdog timer, and set or read six numbered general purpose inputs, outputs and GPIO
 * statuses. The class holds no managed state: each method is a direct P/Invoke, so every call goes
 * straight to the native library with its int arguments unchanged.
 */
using System.Runtime.InteropServices;
//VTC1010IOLib for VTC1010 IO Read and Write
namespace GenLib.VTC
{
    /// <summary>
    /// Internal, so only code in this assembly can reach these imports; the DLL is located and
    /// loaded on the first call, and a missing DLL surfaces then as DllNotFoundException.
    /// </summary>
    internal static class VTC1010IOLib
    {
        /// <summary>
        /// Both arguments are passed by ref, so the native side writes the version numbers into the
        /// caller's variables, which must be assigned before the call.
        /// </summary>
        [DllImport("VTC1010_IO.dll")]
        public static extern void Get_DLL_Version(ref int nMajorVersion, ref int nMinorVersion);
        [DllImport("VTC1010_IO.dll")]
        public static extern int Library_Initial();
        [DllImport("VTC1010_IO.dll")]
        public static extern void Library_Release();
        [DllImport("VTC1010_IO.dll")]
        public static extern int LED_Control_GetIgnition();
        [DllImport("VTC1010_IO.dll")]
        public static extern int Car_Battery_GetStatus();
        /// <summary>
        /// No range checks happen on the managed side, so any int given to the watchdog setters is
        /// passed through as is.
        /// </summary>
        [DllImport("VTC1010_IO.dll")]
        public static extern void WDT_Switch(int nStatus);
        [DllImport("VTC1010_IO.dll")]
        public static extern void WDT_Time_Setting(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void WDT_Clear_Timer();
        /// <summary>
        /// Each channel has its own entry point rather than an index parameter, so outputs 1 to 6
        /// map to six separate exports.
        /// </summary>
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_1(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_2(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_3(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_4(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_5(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPO_6(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_1();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_2();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_3();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_4();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_5();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPI_6();
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_1(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_2(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_3(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_4(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_5(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern void GPIO_SetGPIO_Status_6(int nData);
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_1();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_2();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_3();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_4();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_5();
        [DllImport("VTC1010_IO.dll")]
        public static extern int GPIO_ReadGPIO_Status_6();
    }
}
