/*
 * Gives names to the numeric states, step sequences and codes that the controller logic switches
 * on, so each value is fixed by its explicit number.
 */
namespace ralletia
{
    /// <summary>
    /// The link tests expect WaitforWriteDone to fall back to Initial after one exchange in which
    /// the code was written to the device.
    /// </summary>
    public enum VerifyCodeState
    {
        Initial             = 0,
        WaitforWriteDone    = 1,
        Delay               = 2,
        ClearCode           = 3,
    }

    public enum UsrLvl
    {
        ulUser  = 0,    // 用户级
        ulEng   = 1,    // 工程师
        ulSu    = 2,    // 超级用户
    }

    public enum LsrStartupStep
    {
        ssNull          = 0,
        ssDio           = 1,
        ssExt           = 2,
        ssQs            = 3,
        ssSht           = 4,
        ssPwm           = 5,
        ssPrf           = 6,
        ssIp            = 7,    // MotionSpeed 运动电流
        ssIpTh          = 8,    // 延时
        ssIdi           = 9,
        ssIdiTh         = 10,   // 延时
    };

    // 设备关机步骤
    public enum LsrShutdownStep
    {
        /// <summary>
        /// Step 0 is the idle value, shared in name with the startup and self-test sequences,
        /// though each enum is a separate type.
        /// </summary>
        ssNull          = 0,
        ssIdi           = 1,    // 设置准备生效的待机电流
        ssDio           = 2,
        ssExt           = 3,
        ssQs            = 4,
        ssSht           = 5,
    }

    public enum LsrSelfTestStep
    {
        ssNull          = 0,    // 空闲
        ssQsExt         = 1,    // 前后limit使能
        ssMode          = 2,    // 松开抱闸
        ssModeDone      = 3,    // 抱闸松开, 逐步将最终停止电流降至0A
        ssModeOff       = 4,
        ssQsExtOff      = 5
    }

    public enum MoveUpdate
    {
        muIdle = 0,
        muSet = 1,
        muReset = 2,
    }

    // 系统状态 SysSte
    public static class SYSTEM_STE
    {
        public const ushort PREPARE_OVER = 4;   // 准备完成
        public const ushort SHUTDOWNING = 6;    // 关机中 (5 运行)
    }
}
