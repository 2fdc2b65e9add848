/*
 * Scan stages numbered from 5 up to 100, with each later stage having a larger value, so stages
 * can be compared numerically.
 */
namespace IxneNor.CBus.Models
{
    public enum DeviceScanStage
    {
        // 寻址
        Address1 = 5,
        // 读取序列号
        SerialReceived = 10,
        // 分配标识（虚拟地址）
        Address2 = 15,
        // 标识分配已完成
        SyncDone = 20,
        // 队列就绪
        ScanAttributesQueued = 30,
        /// <summary>
        /// Lies numerically between ScanAttributesQueued (30) and NetVoltageReceived (60).
        /// </summary>
        ScanAttributesStarted = 40,
        // 读取电压
        NetVoltageReceived = 60,
        // 读取型号
        PartNameReceived = 80,
        // 扫描完成
        Done = 100
    }
}
