/*
 * Converts ADO.NET tables to and from JSON text by two routes. The ToJson overloads and
 * ToDataTable use JavaScriptSerializer with its length limit raised. DataTableToJson,
 * JsonToDataTable and StringToJsonString use Json.NET. The DataSet overload calls the DataTable
 * overload, which wraps the table in a DataView and calls the view overload, so all three share
 * one row-to-dictionary routine. Two private nested types give Json.NET a resolver whose value
 * provider reports null property values as empty strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Xml;

namespace TORNEBEX.Common
{
    public class Converters
    {
        #region //*--DataSet/DataTable/json--*
        ///<summary>
        ///<param name="dataSet">dataset</param>
        ///</summary>
        public static string ToJson(DataSet dataSet)
        {
            // Output is an object keyed by table name, each value being the array from
            // ToJson(DataTable); the name is placed between quotes as it stands.
            string jsonString = "{";
            foreach (DataTable table in dataSet.Tables)
            {
                jsonString += "\"" + table.TableName + "\":" + ToJson(table) + ",";
            }
            // Drops the comma after the last table; with no tables the result is {}.
            jsonString = jsonString.TrimEnd(',');
            return jsonString + "}";
        }

        ///<summary>
        ///<param name="dt">datatable</param>
        ///</summary>
        public static string ToJson(DataTable dt)
        {
            // A view made straight from the table has no filter or sort, so rows come out in the
            // table's own order.
            DataView dv = new DataView(dt);
            return ToJson(dv);
        }

        ///<summary>
        ///<param name="dv">dataview</param>
        ///</summary>
        public static string ToJson(DataView dv)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            // With the default limit, Serialize throws on large tables; Int32.MaxValue lifts that
            // limit.
            jsonSerializer.MaxJsonLength = Int32.MaxValue;
            ArrayList arrayList = new ArrayList();
            foreach (DataRowView dataRowView in dv)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();  //实例化一个参数集合  
                foreach (DataColumn dataColumn in dv.Table.Columns)
                {
                    // Each cell is stored as its ToString text, so numbers and dates become JSON
                    // strings and DBNull becomes an empty string: a row with Id 1 and Name a gives
                    // {"Id":"1","Name":"a"}.
                    dictionary.Add(dataColumn.ColumnName, dataRowView[dataColumn.ColumnName].ToString());
                }
                arrayList.Add(dictionary); //ArrayList集合中添加键值  
            }
            return jsonSerializer.Serialize(arrayList);

        }
        #endregion

        #region //*--和Json相互转换--*

        /// <summary>
        /// json数据转换成DataTable
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static System.Data.DataTable ToDataTable(string json)
        {

            DataTable dataTable = new DataTable();  //实例化

            try
            {

                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;

                // Expects a top-level array of objects, each arriving as a Dictionary<string,
                // object>; any other shape makes the cast or loop below throw, and the method
                // returns null.
                ArrayList arrayList = jss.Deserialize<ArrayList>(json);

                // An empty array returns an empty table with no columns.
                if (arrayList.Count > 0)
                {
                    Dictionary<string, object> firstRow = arrayList[0] as Dictionary<string, object>;
                    if (firstRow.Keys.Count() <= 0)
                    {
                        return dataTable;
                    }
                    foreach (string key in firstRow.Keys)
                    {
                        // Columns and their types come only from the first object, so
                        // [{"a":1,"b":"x"}] gives an Int32 column a and a String column b; a null
                        // value there makes GetType throw and the result null.
                        dataTable.Columns.Add(key, firstRow[key].GetType());
                    }
                    foreach (Dictionary<string, object> dictionary in arrayList)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        foreach (string key in dictionary.Keys)
                        {
                            // A key missing from the first object, or a value the column type
                            // cannot take, throws here and turns the whole result into null.
                            dataRow[key] = dictionary[key];
                        }
                        dataTable.Rows.Add(dataRow); //循环添加行到DataTable中
                    }
                }
                return dataTable;
            }
            catch
            { return null; }

        }
        #endregion //*--和Json相互转换--*
        



        /// <summary>
        /// DataTable格式转json格式
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static string DataTableToJson(DataTable dataTable)
        {
            // Ignore leaves out members equal to their type's default, and the resolver's value
            // provider reports null property values as "".
            var jsonSetting = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,   // 空值处理
                NullValueHandling = NullValueHandling.Include,
                ContractResolver = new NullToEmptyStringResolver(),
            };
            return JsonConvert.SerializeObject(dataTable, Newtonsoft.Json.Formatting.None, jsonSetting);
        }

        /// <summary>
        /// 将JSON字符串转化为DataTable
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataTable JsonToDataTable(string json)
        {
            // Unlike ToDataTable, parse errors are not caught and reach the caller.
            return JsonConvert.DeserializeObject<DataTable>(json);
        }

        /// <summary>
        /// string 转 jsonstring 格式
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static string StringToJsonString(string strData)
        {
            string json = JsonConvert.SerializeObject(strData);
            // Serializing gives a quoted, escaped literal. The first Remove drops the leading
            // quote; json.Length still measures the unshortened text, so the second drops the
            // trailing one. For example, a"b becomes "a\"b" and then a\"b.
            json = json.Remove(0, 1).Remove(json.Length - 2, 1);
            return json;
        }

        /// <summary>
        /// 空值处理
        /// </summary>
        private class NullToEmptyStringResolver : DefaultContractResolver
        {
            /// <summary>
            /// Builds the contract from the type's properties only, each read through the
            /// null-to-empty provider instead of the default value reading.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return type.GetProperties().Select(p =>
                {
                    var jsonProperty = CreateProperty(p, memberSerialization);
                    jsonProperty.ValueProvider = new NullToEmptyStringValueProvider(p);
                    return jsonProperty;
                }).ToList();
            }
        }


        /// <summary>
        /// string 属性空值处理
        /// </summary>
        private class NullToEmptyStringValueProvider : IValueProvider
        {
            private PropertyInfo _MemberInfo;

            public NullToEmptyStringValueProvider(PropertyInfo memberInfo)
            {
                _MemberInfo = memberInfo;
            }

            // 从对象中获取属性值
            public object GetValue(object target)
            {
                object result = _MemberInfo.GetValue(target);
                // Any null becomes "", whatever the property's declared type; writes through
                // SetValue are unchanged.
                if (result == null) result = "";
                return result;
            }

            // 给对象的属性赋值
            public void SetValue(object target, object value)
            {
                _MemberInfo.SetValue(target, value);
            }
        }


        


    }

}
