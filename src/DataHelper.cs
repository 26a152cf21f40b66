/*
 * Runs export queries on SQL Server and turns each result into delimited text lines for FileHelper
 * to write. ConnectAndOpen must run first, because it sets the single static connection that
 * ChangeDatabase, GetHeaderAndRows and Close all use. ExportData switches that connection to an
 * item's database, builds the header and rows, and writes them under Program.OutputFolder.
 * Failures come back as false plus a message rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    public class DataHelper
    {
        /// <summary>
        /// Joins both header and row fields, so the files are pipe-separated even though ExportMenu
        /// gives them .csv names.
        /// </summary>
        static string delimiter = "|";

        /// <summary>
        /// Replaced by every ConnectAndOpen call and null before the first one.
        /// </summary>
        private static SqlConnection connection;

        /// <summary>
        /// The new connection replaces the previous one even when Open fails, and the exception
        /// message is returned with false.
        /// </summary>
        internal static bool ConnectAndOpen(string connectionString, out string errorMessage)
        {
            errorMessage = "";

            connection = new SqlConnection(connectionString);

            try
            {
                connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Lets one open connection read items from different databases on the same server.
        /// </summary>
        internal static bool ChangeDatabase(string databaseName, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                connection.ChangeDatabase(databaseName);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Stops at the first failing step of database switch, query and file write. Query and
        /// write errors are prefixed with the item name or the file path, while a database switch
        /// error is passed on unchanged.
        /// </summary>
        internal static bool ExportData(ExportItem exportItem, out string errorMessage)
        {
            errorMessage = "";

            string header;
            string[] rows;

            if (!DataHelper.ChangeDatabase(exportItem.DatabaseName, out errorMessage))
            {
                return false;
            }

            if (!DataHelper.GetHeaderAndRows(exportItem.ExportType, exportItem.QueryString, out header, out rows, out errorMessage))
            {
                errorMessage = string.Format("Unable to retrieve data: {0} - {1}", exportItem.Name, errorMessage); 
                return false;
            }


            // StreamWriter overwrites any existing file with the same name in the output folder.
            string exportFile = Path.Combine(Program.OutputFolder, exportItem.FileName);

            if (!FileHelper.ExportToCSVFile(exportFile, header, rows, out errorMessage))
            {
                errorMessage = string.Format("Could not export file: {0} - {1}", exportFile, errorMessage);
                return false;
            }
           
            return true;
        }

        internal static void Close()
        {
            try
            {
                connection.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// The header is the first table's column names. Each row joins its values, writing DBNull
        /// as an empty field, strings in double quotes and other types through ToString. For
        /// address-book items one AccountType value is appended to the header and to every row.
        /// Example: columns Id and Name with a row 7, "Box" give header Id|Name|AccountType and row
        /// 7|"Box"| followed by the entity name.
        /// </summary>
        internal static bool GetHeaderAndRows(ExportItem.ExportTypeEnum exportType, string query, out string header, out string[] rows, out string errorMessage)
        {
            header = "";
            rows = new string[0];
            errorMessage = "";

            string accountTypeValue = "";

            try
            {
                if(exportType == ExportItem.ExportTypeEnum.AddressBook)
                {
                    // Reading Entity queries the registry and prints version details, so it is
                    // done once per call rather than once per row.
                    accountTypeValue = PELVAVIOVersionInfo.Entity.ToString();
                }

                var dataAdapter = new SqlDataAdapter(query, connection);

                var sqlDataSet = new DataSet();

                // With zero rows returned, rows stays the empty array and the file gets only the
                // header line.
                var recordsReturned = dataAdapter.Fill(sqlDataSet);

                //Build the header row
                var headerList = new List<string>();

                foreach (DataColumn column in sqlDataSet.Tables[0].Columns)
                {
                    headerList.Add(column.ToString());
                }

                //Add 'AccountType' Column: PELVAVIOExpressInternationalGL or TNTUKNationalGL
                if (exportType == ExportItem.ExportTypeEnum.AddressBook)
                {
                    headerList.Add("AccountType");
                }

                header = string.Join(delimiter, headerList);

                //Build the List of rows
                if (recordsReturned > 0)
                {
                    var rowList = new List<string>();
                    var rowStringList = new List<string>();

                    foreach (DataRow row in sqlDataSet.Tables[0].Rows)
                    {
                        // One list is reused across rows, so it must be cleared before each row is
                        // built.
                        rowList.Clear();

                        for (int ndx = 0; ndx < sqlDataSet.Tables[0].Columns.Count; ndx++)
                        {
                            if (row[ndx].GetType() == typeof(System.DBNull))
                            {
                                rowList.Add("");
                            }
                            else
                            {
                                if (row[ndx].GetType() == typeof(string))
                                {
                                    rowList.Add(string.Format("\"{0}\"", row[ndx].ToString()));
                                }
                                else
                                {
                                    rowList.Add(row[ndx].ToString());
                                }
                            }
                        }

                        //Add 'AccountType' Column: PELVAVIOExpressInternationalGL or TNTUKNationalGL
                        if (exportType == ExportItem.ExportTypeEnum.AddressBook)
                        {
                            rowList.Add(accountTypeValue);
                        }

                        rowStringList.Add(string.Join(delimiter, rowList));
                    }

                    rows = rowStringList.ToArray();
                }

                return true;
            }
            catch (Exception ex)
            {
                // rows is assigned only after every row has been built, so after a failure it is
                // still the empty array.
                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
