/*
 * Reads and writes single bytes on one fixed WMI instance in the root\WMI namespace by invoking
 * its Get_EC, Get_Data, Set_Data, Get_SMBUS and Set_SMBUS methods. The constructor binds the
 * instance, builds a shared input-parameter template, then reads a version string into ECVersion.
 * Each offset-based read or write clones that template and puts a 32-byte buffer into its embedded
 * Data.Bytes. The reply's byte 0 is treated as a status, where 1 means success. If the template
 * could not be built, every data method returns false without calling WMI. Other methods format
 * raw replies and list the instance's properties and methods as text.
 */
using System;
using System.Management;
using System.Text;

namespace Tablet_Manager
{
    public class WmiHelper
    {
        /// <summary>
        /// Bound WMI object that every method invokes on; set once in the constructor.
        /// </summary>
        private ManagementObject _moClassInstance;
        private readonly string _namespace = @"root\WMI";
        private readonly string _instancePath = "MSI_ACPI.InstanceName='ACPI\\PNP0C14\\0_0'";
        /// <summary>
        /// Input-parameter template filled by CreateParamsInstance and cloned for each call, so the
        /// shared template itself is never edited. A null value here makes every data method return
        /// false.
        /// </summary>
        private ManagementBaseObject MboInParams = null;
        /// <summary>
        /// Embedded Data object of the template, set together with MboInParams under the same lock.
        /// </summary>
        private ManagementBaseObject MboInParamsValue = null;
        /// <summary>
        /// Filled by the constructor through Get_EC; it stays empty when the reply's status byte is
        /// not 1.
        /// </summary>
        public string ECVersion = "";
        public WmiHelper()
        {
            try
            {
                ManagementScope scope = new ManagementScope(_namespace);
                ManagementPath path = new ManagementPath(_instancePath);
                _moClassInstance = new ManagementObject(scope, path, null);
                // The template must exist before Get_EC runs, because Get_EC returns false at once
                // while MboInParams is null.
                CreateParamsInstance();
                Get_EC(out ECVersion);
            }
            catch (ManagementException ex)
            {
                // Failures are rethrown as a plain Exception carrying only the message, so callers
                // cannot catch ManagementException from construction.
                throw new Exception($"初始化 WMI 對象失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"初始化時發生錯誤: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the raw Get_EC output object for GetResultAsString or GetDataString; unlike
        /// Get_EC, it does not check MboInParams first.
        /// </summary>
        public ManagementBaseObject ExecuteGetEcMethod()
        {
            try
            {

                // 執行方法
                return _moClassInstance.InvokeMethod("Get_EC", null, null);
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_EC 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_EC 時發生錯誤: {ex.Message}");
            }
        }

        /// <summary>
        /// Invokes Get_EC with no input and decodes the reply. For example, reply bytes [1, x, 'V',
        /// '1'] give version "V1" and true. Any other first byte leaves version empty and returns
        /// false.
        /// </summary>
        public bool Get_EC(out string version)
        {
            version = "";
            Boolean result = false;
            // Get_EC itself takes no input, but this guard still makes it fail quietly when the
            // template was never created.
            if (MboInParams == null)
            {
                return result;
            }
            try
            {
                ManagementBaseObject mboResular = _moClassInstance.InvokeMethod("Get_EC", null, null);
                if (mboResular == null)
                {
                    throw new Exception("未返回數據");
                }
                ManagementBaseObject mboResult_Data = (ManagementBaseObject)mboResular["Data"];
                byte[] myData_Bytes = (byte[])mboResult_Data["Bytes"];            
            

                if (myData_Bytes[0] == 1)
                {
                    // Skips the status byte and the byte after it; all remaining bytes are decoded
                    // as ASCII, so any trailing zero bytes become '\0' characters in the string.
                    version = Encoding.ASCII.GetString(myData_Bytes, 2, myData_Bytes.Length - 2);
                    result = true;
                }
                return result;
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_Data 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_Data 時發生錯誤: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads one byte at offset. For example, offset 0x10 sends [0x10, 0, …, 0]; a reply of [1,
        /// 0x2A, …] sets value to 0x2A and returns true. A status other than 1 returns false with
        /// value 0.
        /// </summary>
        public bool Get_Data(Byte offset, out byte value)
        {
            value = 0;
            Boolean result = false;
            if (MboInParams == null)
            {
                return result;
            }
            try
            {
                // 執行方法 Get_Data
                byte[] myData_Bytes = new byte[32];
                myData_Bytes[0] = offset;

                // Cloning keeps the shared template unchanged, so concurrent or later calls start
                // from the same clean parameters.
                ManagementBaseObject tmpInParams = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject myData = (ManagementBaseObject)tmpInParams["Data"];

                myData.SetPropertyValue("Bytes", myData_Bytes);

                // Writes the modified Data object back into the cloned parameters, so the new
                // Bytes array goes with the call.
                tmpInParams.SetPropertyValue("Data", myData);

                // 執行方法
                ManagementBaseObject mboResular = _moClassInstance.InvokeMethod("Get_Data", tmpInParams, null);
                if (mboResular == null)
                {
                    throw new Exception("未返回數據");
                }
                // The reply carries the same embedded Data object with a Bytes array, where byte 0
                // is the status and byte 1 is the read value.
                ManagementBaseObject mboResult_Data = (ManagementBaseObject)mboResular["Data"];
                byte[] myData_getData_Bytes = (byte[])mboResult_Data["Bytes"];

                if (myData_getData_Bytes[0] == 1)
                {
                    value = myData_getData_Bytes[1];
                    result = true;
                }
                return result;
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_Data 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_Data 時發生錯誤: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes value at offset by sending [offset, value, 0, …]. It returns true only when the
        /// reply's byte 0 is 1; WMI or cast failures are rethrown as a plain Exception.
        /// </summary>
        public bool Set_Data(Byte offset,  byte value)
        {
            Boolean result = false;
            if (MboInParams == null)
            {
                return result;
            }
            try
            {
                // 執行方法 Set_Data
                byte[] myData_Bytes = new byte[32];
                myData_Bytes[0] = offset;
                myData_Bytes[1] = value;

                ManagementBaseObject tmpInParams = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject myData = (ManagementBaseObject)tmpInParams["Data"];

                myData.SetPropertyValue("Bytes", myData_Bytes);

                tmpInParams.SetPropertyValue("Data", myData);

                ManagementBaseObject result_Set = _moClassInstance.InvokeMethod("Set_Data", tmpInParams, null);

                if (result_Set == null)
                {
                    throw new Exception("未返回數據");
                }
                ManagementBaseObject result_Data = (ManagementBaseObject)result_Set["Data"];
                byte[] setData_Bytes = (byte[])result_Data["Bytes"];


                if (setData_Bytes[0] == 1)
                {
                    result = true;
                }
                return result;
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_Data 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_Data 時發生錯誤: {ex.Message}");
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Same request and reply layout as Get_Data, but invokes Get_SMBUS. Offset goes in byte 0,
        /// and the returned value comes from byte 1 when byte 0 is 1.
        /// </summary>
        public bool Get_SMBUS(Byte offset, out byte value)
        {
            value = 0;
            Boolean result = false;
            if (MboInParams == null)
            {
                return result;
            }
            try
            {
                // 執行方法
                byte[] myData_Bytes = new byte[32];
                myData_Bytes[0] = offset;

                ManagementBaseObject tmpInParams = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject myData = (ManagementBaseObject)tmpInParams["Data"];

                myData.SetPropertyValue("Bytes", myData_Bytes);

                tmpInParams.SetPropertyValue("Data", myData);

                // 執行方法
                ManagementBaseObject mboResular = this._moClassInstance.InvokeMethod("Get_SMBUS", tmpInParams, null);
                if (mboResular == null)
                {
                    throw new Exception("未返回數據");
                }
                ManagementBaseObject mboResult_Data = (ManagementBaseObject)mboResular["Data"];
                byte[] myData_getData_Bytes = (byte[])mboResult_Data["Bytes"];

                if (myData_getData_Bytes[0] == 1)
                {
                    value = myData_getData_Bytes[1];
                    result = true;
                }
                return result;
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_SMBUS 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_SMBUS 時發生錯誤: {ex.Message}");
            }
        }

        /// <summary>
        /// Same layout as Set_Data, but invokes Set_SMBUS. Byte 0 is the offset and byte 1 is the
        /// value; success requires reply byte 0 to be 1.
        /// </summary>
        public bool Set_SMBUS(Byte offset, byte value)
        {
            Boolean result = false;
            if (MboInParams == null)
            {
                return result;
            }
            try
            {
                byte[] myData_Bytes = new byte[32];
                myData_Bytes[0] = offset;
                myData_Bytes[1] = value;

                ManagementBaseObject tmpInParams = (ManagementBaseObject)MboInParams.Clone();
                ManagementBaseObject myData = (ManagementBaseObject)tmpInParams["Data"];

                myData.SetPropertyValue("Bytes", myData_Bytes);

                tmpInParams.SetPropertyValue("Data", myData);
                // 執行方法 Set_SMBUS
                ManagementBaseObject result_Set = _moClassInstance.InvokeMethod("Set_SMBUS", tmpInParams, null);
                if (result_Set == null)
                {
                    throw new Exception("未返回數據");
                }
                ManagementBaseObject result_Data = (ManagementBaseObject)result_Set["Data"];
                byte[] setData_Bytes = (byte[])result_Data["Bytes"];


                if (setData_Bytes[0] == 1)
                {
                    result = true;
                }
                return result;
            }
            catch (ManagementException ex)
            {
                throw new Exception($"執行 Get_Data 方法失敗: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"執行 Get_Data 時發生錯誤: {ex.Message}");
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Lists only the top-level properties, one "name: value" line each. The embedded Data
        /// object is printed as its ToString result, not expanded.
        /// </summary>
        public string GetResultAsString(ManagementBaseObject result)
        {
            if (result == null)
                return "未返回數據";

            var sb = new StringBuilder();
            sb.AppendLine("方法執行成功，返回數據如下：");

            foreach (PropertyData property in result.Properties)
            {
                sb.AppendLine($"{property.Name}: {property.Value}");
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Shows the reply's Data.Bytes as hyphen-separated hex, so [0x01, 0x2A] becomes "01-2A".
        /// This is followed by a separator line and the Data object rendered as MOF text. Errors
        /// are returned as text, not thrown.
        /// </summary>
        public string GetDataString(ManagementBaseObject result)
        { 
            if (result == null)
                return "未返回數據";
            try
            {

                ManagementBaseObject dataObject = (ManagementBaseObject)result["Data"];
                // 處理 Data 屬性為 byte[] 類型
                string bytesPropertyString = BitConverter.ToString((byte[])dataObject["Bytes"]);
                string dataPropertyString = dataObject.GetText(TextFormat.Mof);
                return bytesPropertyString + "\n------\n" + dataPropertyString;

            }
            catch (InvalidCastException)
            {
                return "Data 屬性無法轉換為 byte[] 類型";
            }
            catch (Exception ex)
            {
                return $"處理 Data 屬性時發生錯誤: {ex.Message}";
            }
        }

        /// <summary>
        /// Has no try block, so a WMI error while reading the instance or its class propagates to
        /// the caller.
        /// </summary>
        public string GetAllFunctions()
        {
            if (_moClassInstance == null)
                return "WMI 對象未初始化";

            StringBuilder sb = new StringBuilder();
                sb.AppendLine("WMI 對象包含的功能：");

                // 顯示屬性
                sb.AppendLine("屬性：");
                foreach (PropertyData property in _moClassInstance.Properties)
                {
                    sb.AppendLine($"- {property.Name}: {property.Value}");
                }

                // 顯示方法
                ManagementClass mc = new ManagementClass(_moClassInstance.ClassPath);
                sb.AppendLine("方法：");
                foreach (MethodData method in mc.Methods)
                {
                    sb.AppendLine("Name - " + method.Name);
                    sb.AppendLine($"In - {method.InParameters}");
                    sb.AppendLine($"Out - {method.OutParameters}");
                }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the input template shared by the byte methods, which all send an embedded Data
        /// object with a Bytes array. It first asks WMI for Set_Data's parameters, then falls back
        /// to the output of Get_WMI. Errors are only logged, so MboInParams can remain null.
        /// </summary>
        public void CreateParamsInstance()
        {
            // AMW0 & AMW3 BIOS DLL on same GetMethodParameters function,
            // so we just need to get once and store for reusing later.
            Boolean result = false;

            // Get Set_Data input parameters
            try
            {
                ManagementBaseObject paramsInstance = this._moClassInstance.GetMethodParameters("Set_Data");
                // Locks on this object so that MboInParams and MboInParamsValue are replaced
                // together.
                lock (this)
                {
                    MboInParams = paramsInstance;
                    MboInParamsValue = (ManagementBaseObject)MboInParams["Data"];
                }
                // The first attempt counts only when both the template and its Data object are
                // non-null; otherwise the fallback runs.
                result = (MboInParams != null) && (MboInParamsValue != null);
            }
            catch (Exception ex)
            {
                Tablet_manager.App.logWriter.Log_Write("Error on GetMethodParameters(\"Set_Data\"): " + ex.Message);
            }


            if (!result)
            {
                // use input parameter by executing "Get_WMI" methods default value
                // Some of the (old) DLL doesn't support the GetMethodParameters function, so we do it a different way
                try
                {
                    lock (this)
                    {
                        // Uses the output object of Get_WMI as the template. If it returns null,
                        // reading Data throws, and the failure is logged by the catch below.
                        MboInParams = this._moClassInstance.InvokeMethod("Get_WMI", null, null);
                        MboInParamsValue = (ManagementBaseObject)MboInParams["Data"];
                    }
                    Tablet_manager.App.logWriter.Log_Write("Create input params instance from executing Get_WMI");
                }
                catch (ManagementException ex)
                {
                    // Logs the WMI error code with the message through the application's log
                    // writer; nothing is rethrown.
                    Tablet_manager.App.logWriter.Log_Write(String.Format("Error when getting WMI: {0} : {1}", ex.ErrorCode, ex.Message));
                }
                catch (Exception ex)
                {
                    Tablet_manager.App.logWriter.Log_Write("Error when getting WMI: " + ex.Message);
                }
            }
        }
    }


}
