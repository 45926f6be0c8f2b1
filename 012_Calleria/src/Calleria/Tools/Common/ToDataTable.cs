/*
 * Splits a JSON object or array of objects into DataTables: one table named Header built from the
 * whole input, and one table for each property whose value is an array, named after that property.
 * Each array's rows get an extra column, named by headerPrimaryKeyName, that holds its object's
 * key value so child rows can be joined to their header row. Arrays with the same name across
 * objects are merged into one table, and the Header entry is added last to the returned list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Web.Script.Serialization;

namespace Calleria.Tools.Common
{
    class CalleriaJson
    {
        public List<listJsonDataTable> JsonToDataTable(string jsonString, string headerPrimaryKeyName)
        {
            // The header table is built from the object itself when the input is an
            // object, else from the whole array.
            DataTable dtHeader = setJsonToDataTable("Header", jsonString);
            List<listJsonDataTable> jsonDataArray = new List<listJsonDataTable>();


            JToken token = JToken.Parse(jsonString);
            if (token.Type == JTokenType.Object)
            {
                token = new JArray(token);
            }
            bool headerPKValuefound = false;

            // loop all childrens
            foreach (JObject childData in token.Children<JObject>())
            {
                String PrimaryKeyHeaderValue = "";
                headerPKValuefound = false;
                // Each object is read again as a dictionary because the cast below needs array
                // values to come back as ArrayList from this deserializer.
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<String, Object> datas = js.Deserialize<Dictionary<String, Object>>(childData.ToString());
                foreach (KeyValuePair<string, object> jo in datas)
                {
                    string childArray = jo.Key.ToString();
                    ArrayList childArraydata = null;

                    if (jo.Value != null)
                    {
                        // Key names are compared trimmed and case-insensitively. The value is kept
                        // for arrays handled later in the same object, so arrays handled before
                        // the key is met get an empty value.
                        if (headerPrimaryKeyName.ToLower().Trim().Equals(childArray.ToLower().Trim()))
                        {
                            PrimaryKeyHeaderValue = jo.Value.ToString();
                        }

                        try
                        {
                            // Values that are not arrays fail this cast and land in the empty
                            // catch, so scalar fields produce no table.
                            childArraydata = (ArrayList)datas[childArray];
                            JavaScriptSerializer js1 = new JavaScriptSerializer();
                            String subJson = js1.Serialize(childArraydata);

                            DataTable dtTest = setJsonToDataTable(jo.Key.ToString(), subJson.ToString());
                            // If the array's rows already have a column with this name, Add throws
                            // and the catch skips the array.
                            dtTest.Columns.Add(headerPrimaryKeyName, typeof(String));

                            if (PrimaryKeyHeaderValue.Trim().Length > 0)
                            {
                                headerPKValuefound = true;
                            }
                            foreach (DataRow dtRow in dtTest.Rows)
                            {
                                dtRow[headerPrimaryKeyName] = PrimaryKeyHeaderValue;
                            }
                            dtTest.AcceptChanges();

                            listJsonDataTable id = new listJsonDataTable();
                            id.jsonData = null;
                            id.jsonArrayName = "";


                            // Setting id.jsonData here only marks that a table with this name
                            // already exists, so the new rows are merged into it instead of being
                            // added as a new entry.
                            foreach (listJsonDataTable _id in jsonDataArray)
                            {
                                if (_id.jsonArrayName.Equals(childArray))
                                {
                                    id.jsonData = dtTest;
                                    _id.jsonData.Merge(dtTest);
                                    break;
                                }
                            }
                            if (id.jsonData == null)
                            {
                                id.jsonData = dtTest;
                                id.jsonArrayName = jo.Key.ToString();
                                jsonDataArray.Add(id);
                            }
                        }
                        catch (Exception ex)
                        {
                            string _msg = ex.Message;
                        }

                    }
                }
                //Empty Child Header Values to First Value
                if (!headerPKValuefound)
                {
                    // When no array in this object was filled after the key value was known, rows
                    // in every collected table whose key column is still empty get the value
                    // found. That value is itself empty if the object has no such key.
                    if(jsonDataArray.Count>0)
                    {
                        foreach (listJsonDataTable _entry in jsonDataArray)
                        {
                            DataTable dtTest = _entry.jsonData;
                            DataRow[] dr = dtTest.Select(headerPrimaryKeyName + "=''");
                            foreach (DataRow dtRow in dr)
                            {
                                dtRow[headerPrimaryKeyName] = PrimaryKeyHeaderValue;
                            }
                            dtTest.AcceptChanges();
                        }
                        headerPKValuefound = false;

                    }
                 }
            }

            listJsonDataTable idHeader = new listJsonDataTable();
            idHeader.jsonData = dtHeader;
            idHeader.jsonArrayName = "Header";
            jsonDataArray.Add(idHeader);

            return jsonDataArray;
        }
        private DataTable setJsonToDataTable(String tableName, string jsonString)
        {
            try
            {
                // Newtonsoft turns an array of objects into rows and takes the columns from the
                // property names.
                JToken token = JToken.Parse(jsonString);

                if (token.Type == JTokenType.Object)
                {
                    // An object is turned into an array holding that object, because
                    // DataTable conversion needs an array of rows.
                    token = new JArray(token);
                }
                DataTable dataTable = token.ToObject<DataTable>();
                dataTable.TableName = tableName;
                return dataTable;
            }
            catch (Exception ex)
            {
                // Parse or conversion errors are rethrown with the input JSON appended. The
                // per-array catch in JsonToDataTable swallows them, while the Header call lets
                // them escape.
                throw new Exception(ex.Message + Environment.NewLine + jsonString);
            }
        }

    }

    /// <summary>
    /// Pairs a table with the name of the JSON property it came from, or with Header for the
    /// top-level table.
    /// </summary>
    class listJsonDataTable
    {
        DataTable _jsonData;
        String _jsonArrayName;

        public DataTable jsonData
        {
            get { return _jsonData; }
            set { _jsonData = value; }
        }
        public String jsonArrayName
        {
            get { return _jsonArrayName; }
            set { _jsonArrayName = value; }
        }

    }

}
