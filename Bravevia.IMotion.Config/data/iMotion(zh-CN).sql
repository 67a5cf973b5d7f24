-- Parameter/configuration database iMotion(zh-CN): the build turns this text into the SQLite file.
-- Tables are <Classification>_<Name>; columns are the ones DriveConfig, AxisConfig and
-- DriveParameterCatalogLoader read.
CREATE TABLE Driver_Axis (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT, Num INTEGER, "Index" TEXT, isservo INTEGER);
INSERT INTO Driver_Axis VALUES ('1', 'S', '单轴', 1, '0', 1);

CREATE TABLE Driver_Series (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT, enabled INTEGER, SeriesType TEXT);
INSERT INTO Driver_Series VALUES ('1', 'CDA', 'CAN 总线伺服驱动器 A', 1, 'DriverNode');
INSERT INTO Driver_Series VALUES ('2', 'CDB', 'CAN 总线伺服驱动器 B', 1, 'DriverNode');

CREATE TABLE Driver_Power (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT, IBase TEXT);
INSERT INTO Driver_Power VALUES ('1', '04', '400W', '2.8');
INSERT INTO Driver_Power VALUES ('2', '07', '750W', '4.5');

CREATE TABLE Driver_Voltage (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT);
INSERT INTO Driver_Voltage VALUES ('1', '2', '220V');
INSERT INTO Driver_Voltage VALUES ('2', '4', '48V');

CREATE TABLE Driver_Resistance (Series TEXT, Power TEXT, Voltage TEXT, Resistance REAL);
INSERT INTO Driver_Resistance VALUES ('CDA', '400W', '220V', 50);

CREATE TABLE Driver_Extra (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT);

CREATE TABLE Driver_Comm (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT, Type TEXT);
INSERT INTO Driver_Comm VALUES ('1', 'C', 'CAN-FD', 'None');

CREATE TABLE Driver_Encoder (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT);
INSERT INTO Driver_Encoder VALUES ('1', 'A', '23 位绝对值编码器');

CREATE TABLE Driver_Motor (ID TEXT PRIMARY KEY, Code TEXT, Description TEXT);
INSERT INTO Driver_Motor VALUES ('1', 'M', '伺服电机');

CREATE TABLE Driver_Model (ID TEXT PRIMARY KEY, father_id TEXT, series_id TEXT, param_group TEXT, model_sn_name TEXT, model_description TEXT,
  servo_axis_id TEXT, common_axis_id TEXT, power_num INTEGER, power_id TEXT, voltage_id TEXT, comm_id TEXT, encoder_id TEXT, motor_id TEXT,
  original_format TEXT, display_format TEXT, axis_group_id TEXT);
INSERT INTO Driver_Model VALUES ('1', '', '1', 'CDA', 'CDA', 'CDA 单轴驱动器', '1', '', 1, '1,2', '1', '1', '1', '1', 'CDA{P:2}{V:1}', 'CDA-{P:2}{V:1}', '1');
INSERT INTO Driver_Model VALUES ('2', '', '2', 'CDB', 'CDB', 'CDB 低压驱动器', '1', '', 1, '1', '2', '1', '1', '1', 'CDB{P:2}{V:1}', 'CDB-{P:2}{V:1}', '1');

CREATE TABLE Driver_Module (module TEXT, supportNormal INTEGER, supportBoot INTEGER, model_id TEXT);
INSERT INTO Driver_Module VALUES ('parameter', 1, 0, '1,2');
INSERT INTO Driver_Module VALUES ('firmware', 1, 1, '1,2');
INSERT INTO Driver_Module VALUES ('base', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('analogadjust', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('monitor', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('trialrun', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('wave', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('register', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('alarm', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('pin', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('gain', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('fftanalysis', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('motorsetupwizard', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('motoranalyze', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('motorstudy', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('instsincalib', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('instclear', 1, 0, '1');
INSERT INTO Driver_Module VALUES ('instreset', 1, 0, '1');

CREATE TABLE Driver_Register (Name TEXT, Axis TEXT, Assortment TEXT, No TEXT, model_id TEXT);

CREATE TABLE Driver_Product (PdCode INTEGER, DriverModel TEXT, Description TEXT);
INSERT INTO Driver_Product VALUES (1, 'CDA042', 'CDA 400W 220V');
INSERT INTO Driver_Product VALUES (2, 'CDB044', 'CDB 400W 48V');

CREATE TABLE Axis_Model (id TEXT PRIMARY KEY, Father_Id TEXT, Name TEXT, Description TEXT, IsServo INTEGER);
INSERT INTO Axis_Model VALUES ('1', '', 'Servo', '伺服轴', 1);

CREATE TABLE Axis_Group (id TEXT PRIMARY KEY, code TEXT, Description TEXT, AxisIds TEXT);
INSERT INTO Axis_Group VALUES ('1', 'S1', '单轴', '1');

CREATE TABLE Axis_Module (axis_Id TEXT, module TEXT, SupportNormal INTEGER, SupportBoot INTEGER, Access INTEGER);
INSERT INTO Axis_Module VALUES ('1', 'parameter', 1, 0, 1);

-- Parameter catalog of axis 1: PrIndex/PrSubIndex are the CAN parameter address; Bit8 = read-only, Bit9 = saved to EEPROM.
CREATE TABLE Parameter_Info (Axis_Id TEXT, PrIndex INTEGER, PrSubIndex INTEGER, Name TEXT, Unit TEXT, MinValue INTEGER, MaxValue INTEGER,
  "Default" INTEGER, Sign INTEGER, Enabled INTEGER, Bit0 INTEGER, Bit8 INTEGER, Bit9 INTEGER, PRIMARY KEY (Axis_Id, PrIndex, PrSubIndex));
INSERT INTO Parameter_Info VALUES ('1', 0, 0, '控制模式', '', 0, 2, 0, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 0, 1, '旋转方向', '', 0, 1, 0, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 0, 2, '节点号', '', 1, 127, 1, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 1, 0, '位置环增益', '0.1/s', 0, 30000, 480, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 1, 1, '速度环增益', '0.1Hz', 1, 32767, 270, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 1, 2, '速度积分时间常数', '0.1ms', 1, 10000, 210, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 2, 0, '最大转速', 'rpm', 0, 10000, 10000, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 2, 1, '转矩限制', '%', 0, 500, 300, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 2, 2, '速度偏置', 'rpm', -1000, 1000, 0, 1, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 3, 0, '软件版本', '', 0, 65535, 0, 0, 1, 1, 1, 0);
INSERT INTO Parameter_Info VALUES ('1', 0, 3, '刚性设定', '', 0, 31, 11, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 0, 4, '惯量比', '%', 0, 10000, 250, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 4, 0, 'SI1 输入选择', '', 0, 16777215, 8487297, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 4, 1, 'SI2 输入选择', '', 0, 16777215, 8553090, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 4, 10, 'SO1 输出选择', '', 0, 16777215, 8487297, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 7, '转矩指令附加值', '%', -100, 100, 0, 1, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 8, '正方向转矩补偿值', '%', -100, 100, 0, 1, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 9, '负方向转矩补偿值', '%', -100, 100, 0, 1, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 10, '粘性摩擦补偿增益', '0.1%/(1000r/min)', 0, 10000, 0, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 31, '实时自动调整推定速度', '', 0, 3, 1, 0, 1, 1, 0, 1);
INSERT INTO Parameter_Info VALUES ('1', 6, 32, '实时自动调整自定义设定', '', -32768, 32767, 0, 1, 1, 1, 0, 1);

CREATE TABLE Parameter_Description (Axis_Id TEXT, PrIndex INTEGER, PrSubIndex INTEGER, Description TEXT, Inputs TEXT, PRIMARY KEY (Axis_Id, PrIndex, PrSubIndex));
INSERT INTO Parameter_Description VALUES ('1', 0, 0, '选择驱动器的控制方式。', '0:位置控制
1:速度控制
2:转矩控制');
INSERT INTO Parameter_Description VALUES ('1', 0, 1, '电机正转方向。', '0:逆时针为正
1:顺时针为正');

CREATE TABLE Parameter_Category (Axis_Id TEXT, "Index" INTEGER, Name TEXT, Category TEXT, PRIMARY KEY (Axis_Id, "Index"));
INSERT INTO Parameter_Category VALUES ('1', 0, '基本设定', '0');
INSERT INTO Parameter_Category VALUES ('1', 1, '增益调整', '1');
INSERT INTO Parameter_Category VALUES ('1', 2, '限制与速度', '2');
INSERT INTO Parameter_Category VALUES ('1', 3, '状态', '3');
INSERT INTO Parameter_Category VALUES ('1', 4, '接口设定', '4');
INSERT INTO Parameter_Category VALUES ('1', 6, '特殊设定', '6');

-- Read by the servo library's configs (006) for the parameter, trial-run and base targets.
ALTER TABLE Parameter_Info ADD COLUMN Axis TEXT DEFAULT '0';
CREATE TABLE Parameter_ExtraDescriptionCondition ("Index" INTEGER, Condition TEXT);

CREATE TABLE TestRunParameter_Setting (Assortment INTEGER, No INTEGER);
INSERT INTO TestRunParameter_Setting VALUES (0, 0);
CREATE TABLE TestRunParameter_SetZone (Name TEXT, NameLocal TEXT, "Order" INTEGER, Assortment INTEGER, No INTEGER, Min INTEGER, Max INTEGER, "Default" INTEGER, Unit TEXT, Description TEXT, Modify INTEGER);
CREATE TABLE TestRunParameter_Motion (Name TEXT, NameLocal TEXT, "Order" INTEGER, Assortment INTEGER, No INTEGER, Min INTEGER, Max INTEGER, "Default" INTEGER, Unit TEXT, Description TEXT, Modify INTEGER);
INSERT INTO TestRunParameter_Motion VALUES ('SpeedJog', '点动速度', 1, 0, 4, 0, 6000, 100, 'rpm', '', 1);
INSERT INTO TestRunParameter_Motion VALUES ('PositionMin', '位置下限', 2, 0, 14, -1073741823, 1073741823, -1073741823, 'pulse', '', 0);
INSERT INTO TestRunParameter_Motion VALUES ('PositionMax', '位置上限', 3, 0, 15, -1073741823, 1073741823, 1073741823, 'pulse', '', 0);

CREATE TABLE Base_AxisAddress (Name TEXT, Axis TEXT, MinAddress INTEGER, MaxAddress INTEGER, Repeative INTEGER);
INSERT INTO Base_AxisAddress VALUES ('轴地址', '0', 1, 127, 0);

-- IO pins (PinConfig): function codes, the ones the drives support, their pins and the parameter of each pin.
-- A pin parameter holds (logic << 6 | function code) once per control mode.
CREATE TABLE IOProtocol_FuncCode ("Index" INTEGER, DIR TEXT, CODE INTEGER, TOKEN TEXT, NAME TEXT, LOWACTIVE INTEGER, ALLINACTIVE INTEGER, HIGHACTIVE INTEGER, ALLACTIVE INTEGER);
INSERT INTO IOProtocol_FuncCode VALUES (0, 'In', 0, 'NONE', '无效', 1, 1, 1, 1);
INSERT INTO IOProtocol_FuncCode VALUES (1, 'In', 1, 'SON', '伺服使能', 1, 1, 1, 1);
INSERT INTO IOProtocol_FuncCode VALUES (2, 'In', 2, 'ARST', '报警清除', 1, 1, 1, 1);
INSERT INTO IOProtocol_FuncCode VALUES (0, 'Out', 0, 'NONE', '无效', 1, 1, 1, 1);
INSERT INTO IOProtocol_FuncCode VALUES (1, 'Out', 1, 'ALM', '报警输出', 1, 0, 1, 0);
INSERT INTO IOProtocol_FuncCode VALUES (2, 'Out', 2, 'RDY', '伺服准备好', 1, 0, 1, 0);
CREATE TABLE IOProtocol_IOFuncs (DIR TEXT, Token TEXT);
INSERT INTO IOProtocol_IOFuncs VALUES ('In', 'NONE');
INSERT INTO IOProtocol_IOFuncs VALUES ('In', 'SON');
INSERT INTO IOProtocol_IOFuncs VALUES ('In', 'ARST');
INSERT INTO IOProtocol_IOFuncs VALUES ('Out', 'NONE');
INSERT INTO IOProtocol_IOFuncs VALUES ('Out', 'ALM');
INSERT INTO IOProtocol_IOFuncs VALUES ('Out', 'RDY');
CREATE TABLE IOProtocol_PinSign (DIR TEXT, "INDEX" INTEGER, NAME TEXT, SIGN TEXT);
INSERT INTO IOProtocol_PinSign VALUES ('In', 0, 'SI1', '+');
INSERT INTO IOProtocol_PinSign VALUES ('In', 1, 'SI2', '+');
INSERT INTO IOProtocol_PinSign VALUES ('Out', 0, 'SO1', '+');
CREATE TABLE IOProtocol_PinParam (TOKEN TEXT, Param TEXT);
INSERT INTO IOProtocol_PinParam VALUES ('SI1', 'Pr4.00');
INSERT INTO IOProtocol_PinParam VALUES ('SI2', 'Pr4.01');
INSERT INTO IOProtocol_PinParam VALUES ('SO1', 'Pr4.10');

-- Alarm and warning texts (AlarmConfig); History: where the drive keeps its alarm history among its parameters.
CREATE TABLE AlarmMessage_Alarm (Code INTEGER, Mark TEXT, MaskCode INTEGER, Name TEXT, Reason TEXT, Solution TEXT);
INSERT INTO AlarmMessage_Alarm VALUES (16, 'Er10', 0, '过载', '电机负载超过额定值的时间过长。', '检查负载与增益设定，或换用容量更大的驱动器与电机。');
INSERT INTO AlarmMessage_Alarm VALUES (33, 'Er21', 1, '编码器通信异常', '编码器与驱动器之间的通信中断。', '检查编码器电缆的连接与屏蔽。');
CREATE TABLE AlarmMessage_Warning (Code INTEGER, Mark TEXT, Name TEXT, Reason TEXT, Solution TEXT);
INSERT INTO AlarmMessage_Warning VALUES (160, 'A0', '过载预警', '负载率超过预警值。', '降低负载或延长加减速时间。');
CREATE TABLE AlarmMessage_History (Position TEXT, Capacity INTEGER, "Group" INTEGER);
INSERT INTO AlarmMessage_History VALUES ('Pr3.01', 14, 1);

-- Gain tuning (GainConfig): the estimated parameters, and the friction compensation parameters in the order
-- inertia ratio, torque addition, positive and negative Coulomb friction, viscous friction gain.
CREATE TABLE Gain_GainEstimate (Assortment INTEGER, No INTEGER, Name TEXT, LoadCharacter TEXT);
INSERT INTO Gain_GainEstimate VALUES (0, 4, '惯量比', 'inertia');
CREATE TABLE Gain_RubCompensate (Assortment INTEGER, No INTEGER);
INSERT INTO Gain_RubCompensate VALUES (0, 4);
INSERT INTO Gain_RubCompensate VALUES (6, 7);
INSERT INTO Gain_RubCompensate VALUES (6, 8);
INSERT INTO Gain_RubCompensate VALUES (6, 9);
INSERT INTO Gain_RubCompensate VALUES (6, 10);

-- Wave items (WaveConfig) that the friction compensation captures: Func 1 = actual speed (rpm), 3 = q-axis current (0.1 %).
CREATE TABLE Wave_WaveItem (Name TEXT, Classification TEXT, PickRate REAL, Func INTEGER, Address INTEGER, AxisOffset INTEGER, DataBits INTEGER, Position INTEGER, Length INTEGER, Signed INTEGER);
INSERT INTO Wave_WaveItem VALUES ('实际速度', '速度', 1, 1, 4278190085, 0, 32, 0, 32, 1);
INSERT INTO Wave_WaveItem VALUES ('q轴电流反馈', '电流', 0.1, 3, 4278190090, 0, 32, 0, 32, 1);

-- Motor wizards (MotorFuncConfig): parameter checks per step (0 prepare, 1 start, 2 monitor, 3 stop).
-- The automatic setting needs position control (Pr0.00 = 0).
CREATE TABLE MotorFunc_SetupWizard (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
CREATE TABLE MotorFunc_MotorAutoSetting (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
INSERT INTO MotorFunc_MotorAutoSetting VALUES (0, 0, 0, 0, '0', 1, '', '');
CREATE TABLE MotorFunc_MotorPolarPos (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
CREATE TABLE MotorFunc_SpeedCompensation (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
CREATE TABLE MotorFunc_MotorAnalyze (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
CREATE TABLE MotorFunc_MotorStudy (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);
CREATE TABLE MotorFunc_InstSincalib (Step INTEGER, "Index" INTEGER, Assortment INTEGER, No INTEGER, Expect TEXT, Display INTEGER, VisibleConditions TEXT, EnabledConditions TEXT);

-- Motor models (MotorConfig): a model is inertia (4) + power (2) + voltage + encoder + winding + structure codes.
CREATE TABLE Motor_Supplier (Code TEXT, Description TEXT);
INSERT INTO Motor_Supplier VALUES ('B', '自产');
CREATE TABLE Motor_Inertia (Code TEXT, Description TEXT, Supplier_Code TEXT);
INSERT INTO Motor_Inertia VALUES ('BMLA', '低惯量', 'B');
CREATE TABLE Motor_Power (Code TEXT, Description TEXT);
INSERT INTO Motor_Power VALUES ('04', '400W');
CREATE TABLE Motor_Voltage (Code TEXT, Description TEXT);
INSERT INTO Motor_Voltage VALUES ('2', '220V');
CREATE TABLE Motor_Encoder (Code TEXT, Description TEXT, Encoder INTEGER);
INSERT INTO Motor_Encoder VALUES ('A', '23 位绝对值编码器', 23);
CREATE TABLE Motor_Sequence (Code TEXT, Description TEXT, Supplier_Code TEXT);
INSERT INTO Motor_Sequence VALUES ('1', '标准相序', 'B');
CREATE TABLE Motor_Structure (Code TEXT, Description TEXT);
INSERT INTO Motor_Structure VALUES ('K', '带键槽');
CREATE TABLE Motor_Info (id TEXT, wise_sn TEXT, supply_sn TEXT, material_code TEXT, maxSpeedx1_2 TEXT, current TEXT, torque TEXT, maxTorque TEXT, inertia TEXT, bemf TEXT,
  resistance TEXT, inductance TEXT, polsePairs TEXT, angle TEXT, setSpeed TEXT, hotTimeConstant TEXT, SpeedSchemes TEXT, TorqueSchemes TEXT, RigiditySchemes TEXT, Remark TEXT);
INSERT INTO Motor_Info VALUES ('1', 'BMLA042A1K', 'BMLA042A1K', '', '6000', '280', '127', '382', '42', '28', '170', '550', '5', '0', '3000', '600', '', '', '', '');

-- EtherCAT: the drive model that SlaveNode names for the slave name WSDA_EC (no series, so the program's
-- model dialogs leave it out), the axis column of the categories that SlaveNode's axis groups read, and
-- its object dictionary (ObjectDictionary_*, read by ParameterConfig and EtherCATConfig).
INSERT INTO Driver_Power VALUES ('3', '2R8', '2.8A', '2.8');
INSERT INTO Driver_Comm VALUES ('2', 'EC', 'EtherCAT', 'EtherCAT');
INSERT INTO Driver_Model VALUES ('3', '', '', 'WSDA', 'WSDA', 'EtherCAT 单轴驱动器', '1', '', 1, '3', '1', '2', '1', '1', 'WSDA{P:3}{V:1}{C:2}SB', 'WSDA-{P:3}{V:1}{C:2}SB', '1');
ALTER TABLE Parameter_Category ADD COLUMN Axis TEXT DEFAULT '0';
CREATE TABLE ObjectDictionary_Info_EC (model_id TEXT, ECIndex INTEGER, ECSubIndex INTEGER, Name TEXT, Unit TEXT, MinValue INTEGER, MaxValue INTEGER,
  "Default" INTEGER, Type TEXT, Size INTEGER, Axis TEXT);
INSERT INTO ObjectDictionary_Info_EC VALUES ('3', 0x6060, 0, '操作模式', '', 0, 10, 8, 'INTEGER8', 1, '0');
INSERT INTO ObjectDictionary_Info_EC VALUES ('3', 0x6081, 0, '轮廓速度', 'pulse/s', 0, 2147483647, 100000, 'UNSIGNED32', 4, '0');
CREATE TABLE ObjectDictionary_Description_EC (ECIndex INTEGER, ECSubIndex INTEGER, Description TEXT, Inputs TEXT);
INSERT INTO ObjectDictionary_Description_EC VALUES (0x6060, 0, '驱动器的运行模式。', '1:轮廓位置
3:轮廓速度
8:循环同步位置');
