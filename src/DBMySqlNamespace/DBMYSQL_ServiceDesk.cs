/*
 * Looks up the most recent service record for one product type and serial in a MySQL database,
 * reading either the history or the cash table, and copies its fields into a
 * DBMYSQL_ServiceDeskData object. The connection belongs to the DBMYSQL object passed in, and
 * every lookup holds its Sync lock so that commands on that shared connection do not overlap.
 * Results come back as a tCode, with any error text in strerror.
 */
using System;
using System.Text;
using MySql.Data.MySqlClient;
using CommonNamespace;

namespace DBMySqlNamespace
{
    class DBMYSQL_ServiceDesk
    {
        DBMYSQL _access = null;
        string _dbname = "";
        public static string DBName = "servicedesk";

        public static string CashTableName = "cash";
        public static string HistoryTableName = "history";


        /// <summary>
        /// Indexed by tNames, so the order here must match the enum values.
        /// </summary>
        public static string[] StrColumnNames = 
        {
            "id",
            "product_serial",
            "item_producttype",
            "client_company",
        };

        /// <summary>
        /// Size_ProductType equals the number of real types; None_ProductType marks an empty data
        /// object.
        /// </summary>
        public enum tProductType
        {
            None_ProductType = -1,
            Piterflow_ProductType = 0,
            TV7_ProductType = 1,
            Adi_ProductType = 2,
            Other_ProductType = 3,
            Size_ProductType = 4
        };

        public enum tNames
        {
            id = 0,
            product_serial = 1,
            item_producttype = 2,
            client_company = 3,
            /// <summary>
            /// size is 4, the number of column names.
            /// </summary>
            size
        };

        /// <summary>
        /// Holds one found row; ProdType keeps the raw integer read from the table.
        /// </summary>
        public class DBMYSQL_ServiceDeskData
        {
            uint    _id;
            Int32   _prodtype;
            uint    _serial;
            string  _company;

            public uint Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public Int32 ProdType 
            {
                get { return _prodtype; }
                set { _prodtype = value; }
            }

            public uint Serial 
            {
                get { return _serial; }
                set { _serial = value; }
            }

            public string Company 
            {
                get { return _company; }
                set { _company = value; }
            }

            public void Clear()
            {
                _id = 0;
                _prodtype = (int)tProductType.None_ProductType;
                _serial = 0;
                _company = "";
            }

            public DBMYSQL_ServiceDeskData()
            {
                Clear();
            }
        }

        public DBMYSQL_ServiceDesk(DBMYSQL access)
        {
            _access = access;
        }
        /// <summary>
        /// Fills only the fields whose columns come back and does not clear data first, so values
        /// from an earlier lookup remain unless Clear is called.
        /// </summary>
        public tCode FindOwner(tProductType product, uint serial, DBMYSQL_ServiceDeskData data, bool fromHistory, ref string strerror)
        {
            int ii;
            tCode ret = tCode.sql_fail;
            MySqlDataReader dataReader = null;

            lock (_access.Sync)
            {
                try
                {
                    // With product 1 and serial 500 from history this gives SELECT
                    // `id`,`item_producttype`,`product_serial`,`client_company` FROM
                    // `servicedesk`.`history` WHERE (`item_producttype`=1 AND
                    // `product_serial`=500) ORDER BY `id` DESC LIMIT 1, which returns the row with
                    // the highest id.
                    string query = 
                        "SELECT `{0}`,`{1}`,`{2}`,`{3}` FROM `{4}`.`{5}` WHERE (`{6}`={7} AND `{8}`={9}) ORDER BY `{10}` DESC LIMIT 1";

                    string strquery =
                        String.Format(query, StrColumnNames[(int)tNames.id],
                        StrColumnNames[(int)tNames.item_producttype],
                        StrColumnNames[(int)tNames.product_serial],
                        StrColumnNames[(int)tNames.client_company],
                        DBName, fromHistory ? HistoryTableName : CashTableName,
                        StrColumnNames[(int)tNames.item_producttype], (int)product,
                        StrColumnNames[(int)tNames.product_serial], serial,
                        StrColumnNames[(int)tNames.id]);

                    using (MySqlCommand command = new MySqlCommand())
                    {
                        command.Connection = _access.Connection;
                        command.CommandText = strquery;

                        using (dataReader = command.ExecuteReader())
                        {
                            // No rows gives sql_notfound; the using blocks and the lock are still
                            // released on this early return.
                            if (!dataReader.HasRows)
                            {
                                return tCode.sql_notfound;
                            }

                            while (dataReader.Read())
                            {
                                for (ii = 0; ii < dataReader.FieldCount; ii++)
                                {
                                    string fieldName = "";
                                    string value = "";

                                    try { fieldName = dataReader.GetName(ii); }
                                    catch (Exception) { }

                                    // A failing read leaves value empty, and for the numeric
                                    // columns the Parse call on an empty string then throws, so
                                    // the method returns sql_fail.
                                    try { value = dataReader.GetString(ii); }
                                    catch (Exception) { }

                                    // Columns are matched by name, not by position, so the order
                                    // of the select list does not matter.
                                    if (fieldName == StrColumnNames[(int)tNames.id]) data.Id = uint.Parse(value);
                                    else if (fieldName == StrColumnNames[(int)tNames.item_producttype]) data.ProdType = int.Parse(value);
                                    else if (fieldName == StrColumnNames[(int)tNames.product_serial]) data.Serial = uint.Parse(value);
                                    else if (fieldName == StrColumnNames[(int)tNames.client_company]) data.Company = value;
                                }

                            }
                        }
                    }

                    // Reached only after a successful read; both catch blocks leave ret at
                    // sql_fail and log the message through the shared access object.
                    ret = tCode.sql_ok;
                }
                catch (MySqlException ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_ServiceDesk::FindOwner): "+ ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_ServiceDesk::FindOwner): " + ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            }
            return ret;
        }

    }
}
