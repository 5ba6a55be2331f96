using System;
using System.ComponentModel.Design;
using System.Management;
using System.Text;

namespace Tablet_Manager
{
    /// <summary>
    /// This wraps the MSI_ACPI firmware object in root\WMI. Each call passes a 32-byte buffer: byte
    /// 0 is the offset and byte 1 the value. In the reply, byte 0 equal to 0x01 means success and
    /// byte 1 carries the data that was read.
    /// </summary>
    public class WmiHelper
    {
        private ManagementObject _moClassInstance = null;
        private ManagementBaseObject MboInParams = null;
        private ManagementBaseObject MboInParamsValue = null;

        private readonly string _namespace = @"root\WMI";
        private readonly string _instancePath = "MSI_ACPI.InstanceName='ACPI\\PNP0C14\\0_0'";
        public string ECVersion = "";

        private LogWriter logWriter = new LogWriter();

        public WmiHelper()
        {
            try
            {
                var scope = new ManagementScope(_namespace);
                var path = new ManagementPath(_instancePath);
                _moClassInstance = new ManagementObject(scope, path, null);
                CreateParamsInstance();
                // The constructor fails only if an exception escapes. If CreateParamsInstance
                // could not obtain parameters, it leaves MboInParams null, and every data call
                // then returns false without contacting the firmware.
                Get_EC(out ECVersion);
            }
            catch (ManagementException mex)
            {
                throw new Exception("初始化 WMI 對象失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("初始化時發生錯誤: " + ex.Message);
            }
        }

        public ManagementBaseObject ExecuteGetEcMethod()
        {
            try
            {
                return _moClassInstance.InvokeMethod("Get_EC", null, null);
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_EC 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_EC 時發生錯誤: " + ex.Message);
            }
        }
        public bool Get_EC(out string version)
        {
            version = "";
            bool result = false;

            if (MboInParams == null)
            {
                return result;
            }

            try
            {
                ManagementBaseObject outParams = _moClassInstance.InvokeMethod("Get_EC", null, null);

                if (outParams == null)
                {
                    throw new Exception("未返回數據");
                }

                ManagementBaseObject outDataParms = (ManagementBaseObject)outParams["Data"];
                byte[] outData = (byte[])outDataParms["Bytes"];

                // The reply layout follows the 0x01 status check: the version text starts at byte
                // 2 and runs to the end of the array, including any padding bytes.
                if (outData[0] == 0x01)
                {
                    string version_byte = "";
                    for (int i = 0; i < outData.Length; i++)
                    {
                        version_byte += outData[i].ToString("X2");
                        version_byte += ", ";
                    }
                    version = Encoding.ASCII.GetString(outData, 2, outData.Length - 2);
                    result = true;
                }

                return result;
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_Data 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_Data 時發生錯誤: " + ex.Message);
            }
        }

        public bool Get_Data(byte offset, out byte value)
        {
            value = 0;
            bool result = false;

            if (MboInParams == null)
            {
                return result;
            }

            try
            {
                // The buffer must be exactly 32 bytes because the firmware method's Bytes property
                // is fixed-size. Unused bytes stay zero.
                byte[] inData = new byte[32];
                inData[0] = offset;

                // The template is cloned on each call so that concurrent or later calls never
                // share a modified parameter object.
                ManagementBaseObject input = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject inputData = (ManagementBaseObject)input["Data"];
                inputData.SetPropertyValue("Bytes", inData);
                input.SetPropertyValue("Data", inputData);

                ManagementBaseObject outParams = _moClassInstance.InvokeMethod("Get_Data", input, null);


                if (outParams == null)
                {
                    throw new Exception("未返回數據");
                }

                ManagementBaseObject outDataParms = (ManagementBaseObject)outParams["Data"];
                byte[] outData = (byte[])outDataParms["Bytes"];

                // A status byte other than 0x01 returns false with the value left at zero, not an
                // exception.
                if (outData[0] == 0x01)
                {
                    value = outData[1];
                    result = true;
                }

                return result;
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_Data 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_Data 時發生錯誤: " + ex.Message);
            }
        }
        public bool Set_Data(byte offset, byte value)
        {
            bool result = false;

            if (MboInParams == null)
            {
                return result;
            }

            try
            {
                byte[] inData = new byte[32];
                inData[0] = offset;
                inData[1] = value;

                ManagementBaseObject input = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject inputData = (ManagementBaseObject)input["Data"];

                inputData.SetPropertyValue("Bytes", inData);
                input.SetPropertyValue("Data", inputData);

                ManagementBaseObject outParams = _moClassInstance.InvokeMethod("Set_Data", input, null);


                if (outParams == null)
                {
                    throw new Exception("未返回數據");
                }

                ManagementBaseObject outDataParms = (ManagementBaseObject)outParams["Data"];
                byte[] outData = (byte[])outDataParms["Bytes"];

                if (outData[0] == 0x01)
                {
                    result = true;
                }

                return result;
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_Data 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_Data 時發生錯誤: " + ex.Message);
            }
            catch
            {
            }

            return result;
        }

        public bool Get_SMBUS(byte offset, out byte value)
        {
            value = 0;
            bool result = false;

            if (MboInParams == null)
            {
                return result;
            }

            try
            {
                byte[] inData = new byte[32];
                inData[0] = offset;

                ManagementBaseObject input = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject inputData = (ManagementBaseObject)input["Data"];
                inputData.SetPropertyValue("Bytes", inData);
                input.SetPropertyValue("Data", inputData);

                ManagementBaseObject outParams = _moClassInstance.InvokeMethod("Get_SMBUS", input, null);


                if (outParams == null)
                {
                    throw new Exception("未返回數據");
                }

                ManagementBaseObject outDataParms = (ManagementBaseObject)outParams["Data"];
                byte[] outData = (byte[])outDataParms["Bytes"];

                if (outData[0] == 0x01)
                {
                    value = outData[1];
                    result = true;
                }

                return result;
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_SMBUS 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_SMBUS 時發生錯誤: " + ex.Message);
            }
        }
        public bool Set_SMBUS(byte offset, byte value)
        {
            bool result = false;

            if (MboInParams == null)
            {
                return result;
            }

            try
            {
                byte[] inData = new byte[32];
                inData[0] = offset;
                inData[1] = value;

                ManagementBaseObject input = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject inputData = (ManagementBaseObject)input["Data"];

                inputData.SetPropertyValue("Bytes", inData);
                input.SetPropertyValue("Data", inputData);

                // This invokes the same firmware method as Set_Data, not a separate SMBus setter.
                ManagementBaseObject outParams = _moClassInstance.InvokeMethod("Set_Data", input, null);


                if (outParams == null)
                {
                    throw new Exception("未返回數據");
                }

                ManagementBaseObject outDataParms = (ManagementBaseObject)outParams["Data"];
                byte[] outData = (byte[])outDataParms["Bytes"];

                if (outData[0] == 0x01)
                {
                    result = true;
                }

                return result;
            }
            catch (ManagementException mex)
            {
                throw new Exception("執行 Get_Data 方法失敗: " + mex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("執行 Get_Data 時發生錯誤: " + ex.Message);
            }
            catch
            {
            }

            return result;
        }

        public string GetResultAsString(ManagementBaseObject result)
        {
            if (result == null)
            {
                return "未返回數據";
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("方法執行成功，返回數據如下：");
            foreach (PropertyData prop in result.Properties)
            {
                sb.AppendLine(string.Format("{0}: {1}", prop.Name, prop.Value));
            }
            return sb.ToString();
        }

        public string GetDataString(ManagementBaseObject result)
        {
            if (result == null)
            {
                return "未返回數據";
            }

            try
            {
                ManagementBaseObject dataProperty = (ManagementBaseObject)result["Data"];
                byte[] dataBytes = (byte[])dataProperty["Bytes"];
                // Bytes appear as dash-separated hex, for example 01-2A-00, followed by the MOF
                // text of the Data object.
                string dataBytesHex = BitConverter.ToString(dataBytes);
                string dataText = dataProperty.GetText(TextFormat.Mof);
                return dataBytesHex + "\n------\n" + dataText;
            }
            catch (InvalidCastException)
            {
                return "Data 屬性無法轉換為 byte[] 類型";
            }
            catch (Exception ex)
            {
                return "處理 Data 屬性時發生錯誤: " + ex.Message;
            }
        }

        public string GetAllFunctions()
        {
            if (_moClassInstance == null)
            {
                return "WMI 對象未初始化";
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("WMI 對象包含的功能：");

            sb.AppendLine("屬性：");
            foreach (PropertyData prop in _moClassInstance.Properties)
            {
                sb.AppendLine(string.Format("- {0}: {1}", prop.Name, prop.Value));
            }

            // Methods are listed from the class definition, because an instance object does not
            // enumerate method metadata.
            ManagementClass mc = new ManagementClass(_moClassInstance.ClassPath);
            sb.AppendLine("方法：");
            foreach (MethodData method in mc.Methods)
            {
                sb.AppendLine("Name - " + method.Name);
                sb.AppendLine(string.Format("In - {0}", method.InParameters));
                sb.AppendLine(string.Format("Out - {0}", method.OutParameters));
            }
            return sb.ToString();
        }

        public void CreateParamsInstance()
        {
            // AMW0 & AMW3 BIOS DLL on same GetMethodParameters function,
            // so we just need to get once and store for reusing later.
            bool getParamsSucceed = false;

            try
            {
                // The Set_Data parameter shape is taken as the template for all methods, which
                // share the same Data.Bytes layout.
                ManagementBaseObject inParams = _moClassInstance.GetMethodParameters("Set_Data");
                lock (new object())
                {
                    MboInParams = inParams;
                    MboInParamsValue = (ManagementBaseObject)MboInParams["Data"];
                }
                // Success needs both the parameter object and its nested Data object; otherwise
                // the Get_WMI fallback below runs.
                getParamsSucceed = (MboInParams != null && MboInParamsValue != null);
            }
            catch (Exception ex)
            {
                logWriter.Log_Write("Error on GetMethodParameters(\"Set_Data\"): " + ex.Message);
            }

            if (!getParamsSucceed)
            {
                try
                {
                    lock (new object())
                    {
                        // Some of the (old) DLL doesn't support the GetMethodParameters function, so we do it a different way
                        MboInParams = _moClassInstance.InvokeMethod("Get_WMI", null, null);
                        MboInParamsValue = (ManagementBaseObject)MboInParams["Data"];
                    }
                    logWriter.Log_Write("Create input params instance from executing Get_WMI");
                }
                catch (ManagementException ex)
                {
                    logWriter.Log_Write(string.Format("Error when getting WMI: {0} : {1}", ex.ErrorCode, ex.Message));
                }
                catch (Exception ex)
                {
                    logWriter.Log_Write("Error when getting WMI: " + ex.Message);
                }
            }
        }
    }
}
