/*
 * Declares the records exchanged with the PLC. For TerminalStru, ParkingSpaceStru and
 * MainBlockStru, the order and type of the fields fix each value's byte position in its data
 * block. S7.Net's struct conversion reads the fields in declaration order, and the fixed offsets
 * in PLCLinker.WriteToPLC match that order, so reordering or retyping a field moves data in the
 * PLC. ParkStru, FetchStru and TestStru are plain value holders.
 */
using System;

using System.Runtime.CompilerServices;
namespace PLCLinker
{
    class entity
    {
    }
    /// <summary>
    /// 36 bytes in total: terminalID at 0, the status and button fields through byte 5, the four
    /// Int32 values at 6 to 21, the central-side fields at 22 to 29, the coordinates at 30 and 32,
    /// and groundStatus at 34.
    /// </summary>
    struct TerminalStru//终端数据
    {
        //终端DB块维护
        public Int16 terminalID;//终端车位号
        public Int16 terminalStatus;//旋转盘终端状态
        public Int16 btnStatus;//放车按钮状态
        public Int32 licenseCodeA;//识别车牌信息A
        public Int32 licenseCodeB;//识别车牌信息B
        public Int32 licenseCodeC;//识别车牌信息C
        public Int32 receiptNum;//识别收据号
        //中央监控系统维护
        public Int16 paymentStatus;//缴费验证
        public Int16 licVerification;//车牌验证
        public Int16 parkingFee;//停车费
        public Int16 userType;//用户类型
        //坐标状态
        public Int16 coordX;//终端中心点X
        public Int16 coordY;//终端中心点Y
        //车库地面机具状态维护
        public Int16 groundStatus;//车库地面机具状态
        /// <summary>
        /// Declared without override, so it hides object.ToString. It runs when called on a
        /// TerminalStru variable, while a boxed value printed as object shows the type name
        /// instead. coordX and coordY are left out of the text.
        /// </summary>
        public string ToString()
        {
            string msg = "[" + terminalID + "," +
                                      terminalStatus + "," +
                                      btnStatus + "," +
                                      licenseCodeA + "," +
                                      licenseCodeB + "," +
                                      licenseCodeC + "," +
                                      receiptNum + "," +
                                      paymentStatus + "," +
                                      licVerification + "," +
                                      parkingFee + "," +
                                      userType + "," +
                                      groundStatus + "]";
            return msg;
        }
    }
    /// <summary>
    /// 24 bytes: seven Int16 fields at 0 to 13, receiptNum at 14, spaceStatus at 18, and the two
    /// wheelbase fields at 20 and 22. WriteToPLC's stride of 24 and its offset of 18 rely on this
    /// layout.
    /// </summary>
    struct ParkingSpaceStru
    {
        public Int16 parkingSpace;//车位号
        public Int16 length;//车位长
        public Int16 width;//车位宽
        public Int16 height;//车位高
        public Int16 floorNo;//车位楼层
        public Int16 coordX;//车位坐标X
        public Int16 coordY;//车位坐标Y
        public Int32 receiptNum;//车牌收据编号
        public Int16 spaceStatus;//车位状态
        public Int16 frontWheelbase;//车轮距
        public Int16 rearWheelbase;//车轮距
        public override string ToString()
        {
            string msg = "[" + parkingSpace + "," +
                                      length + "," +
                                      width + "," +
                                      height + "," +
                                      floorNo + "," +
                                      coordX + "," +
                                      coordY + "," +
                                      receiptNum + "," +
                                      spaceStatus + "," +
                                      frontWheelbase + "," +
                                      rearWheelbase + "]";
            return msg;
        }
    }
    struct ParkStru
    {
        public int endPointNo;
        public string licCode;
        public bool unregistered;
        public bool completed;
        public string serialNo;
    }
    struct FetchStru
    {
        public int endPointNo;
        public string serialNo;
        public int paymentStatus;
        public uint fee;
        public int userType;
        public bool completed;
    }
    /// <summary>
    /// The whole record is read from byte 0 of the central block. Only licenseReceived, at byte 18,
    /// is written back by WriteToPLC.
    /// </summary>
    struct MainBlockStru
    {
        //终端维护
        public Int16 terminalID;//终端车位号 INT
        public Int16 numMachineLaunch;//车辆有无检测仪 BOOL
        public Int16 sweepLaserLaunch;//扫描激光触发开关 BOOL
        public Int16 wheelbaseLaserLaunch;//轮距激光触发开关 BOOL
        public Int16 scram;//急停
        public Int16 ready;//入库准备就绪
        public Int16 parkingRunning;//泊车正在执行中
        public Int16 fetchingRunning;//取车正在执行中
        public Int16 sweepLaserStatus;//扫描激光状态
        public Int16 licenseReceived;//车牌识别收据
        public Int16 localAutoMode;//桩模式
        public Int16 remoteMode;//遥控模式
        public Int16 localManualMode;//手动模式
        public Int16 processStopped;//停止运行
        //车库地面机具状态维护
        public Int16 groundAStatus;//车库地面机具状态A
        public Int16 groundBStatus;//车库地面机具状态B
        public Int16 groundCStatus;//车库地面机具状态C
        public Int16 arriveAAndOpen;//入库到位且打开
        public Int16 arriveBAndOpen;
        public Int16 arriveCAndOpen;
        public Int16 leaveAAndOpen;//离开到位且关闭
        public Int16 leaveBAndOpen;
        public Int16 leaveCAndOpen;
        public Int16 processCompleted;//处理完成
    }
    struct TestStru
    {
        public bool test1;
        public UInt16 test2;
        public UInt16 test3;
        /// <summary>
        /// Also declared without override. It prints test1 and the two numbers in hexadecimal.
        /// </summary>
        public string ToString()
        {
            return "[" + test1 + "," + String.Format("{0:X000}", test2) + "," + String.Format("{0:X000}", test3) + "]";
        }
    }
}
