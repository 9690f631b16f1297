/*
 * Wraps one SQLite database file under the application folder, opening a single connection lazily
 * and running parameterized commands and queries on it. Each instance keeps its own connection and
 * connected flag, while all instances share one static lock, so only one command runs at a time.
 * Every query helper first opens the connection if needed. A failed command closes the connection
 * and clears the flag, so the next call reopens it. The card helpers build on these to read,
 * insert, update and delete LogonCards rows and to list and mark LogonClient records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data;

namespace ClientConfig
{
    class DataConn
    {
        /// <summary>
        /// Static, so commands from every DataConn instance are serialized, not only those on one
        /// connection.
        /// </summary>
        private static object objforlock = new object();
        /// <summary>
        /// Resolved against the application base directory. The Data folder must exist, or Open
        /// fails and DBOpen returns false.
        /// </summary>
        string DBFileName = System.AppDomain.CurrentDomain.BaseDirectory + @"Data\CardLogonData8.db";

        private SQLiteConnection conn;

        /// <summary>
        /// True only between a successful Open and the next DBClose or failed command; every helper
        /// checks it before touching conn.
        /// </summary>
        private bool connected = false;    //检查连接是否打开
                                           //打开数据库连接
        public bool DBOpen()
        {
            if (connected)
                return true;  //连接已经被打开

            string sConnectionString = string.Format("Data Source={0};Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10",
                                                     DBFileName);

            
            try
            {
                // A new connection object is made on each reopen. If Open fails, connected stays
                // false and callers skip their command.
                conn = new SQLiteConnection(sConnectionString);
                conn.Open();
                connected = true;
            }
            catch (Exception)
            {
                connected = false;
            }
            return connected;
        }

        //关闭数据库连接
        public void DBClose()
        {
            try
            {
                // The flag is cleared before Close, so even a Close that throws leaves the object
                // ready to reopen.
                connected = false;

                if (conn != null)
                    conn.Close();
            }
            catch
            {

            }
        }

        //执行SQL命令
        public int ExecuteCMD(string strcmd)
        {
            return ExecuteCMD(strcmd, new SQLiteParameter[0]);
        }

        public int ExecuteCMD(string strcmd, params SQLiteParameter[] parameters)
        {
            int affect = 0;
            // Opening happens outside the lock. If it fails, the command is skipped and 0 is
            // returned instead of an error.
            if (!connected)
                DBOpen();

            lock (objforlock)
            {
                if (connected)
                {
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(strcmd, conn))
                        {
                            cmd.Parameters.AddRange(parameters);
                            affect = cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                        // The connection is dropped and the error is rethrown, unlike the Get
                        // helpers, which swallow it.
                        connected = false;
                        DBClose();
                        throw;
                    }
                }
            }
            return affect;
        }
        //查询数据
        public string GetFirstValue(string strsql)
        {
            return GetFirstValue(strsql, new SQLiteParameter[0]);
        }

        public string GetFirstValue(string strsql, params SQLiteParameter[] parameters)
        {
            string result = "";

            if (!connected)
                DBOpen();

            lock (objforlock)
            {
                if (connected)
                {
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(strsql, conn))
                        {
                            cmd.Parameters.AddRange(parameters);
                            object retObj = cmd.ExecuteScalar();
                            // ExecuteScalar returns null when no row matches, which leaves "". A
                            // NULL column arrives as DBNull and converts to "".
                            if (retObj != null)
                                result = Convert.ToString(retObj);
                        }
                    }
                    catch (Exception)
                    {
                        connected = false;
                        DBClose();
                    }
                }
            }
            return result;
        }
        public int GetFirstIntValue(string strsql)
        {
            return GetFirstIntValue(strsql, new SQLiteParameter[0]);
        }

        public int GetFirstIntValue(string strsql, params SQLiteParameter[] parameters)
        {
            int result = 0;
            if (!connected)
                DBOpen();
            lock (objforlock)
            {
                if (connected)
                {
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(strsql, conn))
                        {
                            cmd.Parameters.AddRange(parameters);
                            object retObj = cmd.ExecuteScalar();
                            // A DBNull result cannot convert to an int and throws. The catch then
                            // returns 0 and also closes the connection.
                            if (retObj != null)
                                result = Convert.ToInt32(retObj);
                        }
                    }
                    catch (Exception)
                    {
                        connected = false;
                        DBClose();
                    }
                }
            }
            return result;
        }

        //查询数据
        public DataSet GetQuery(string strcmd)
        {
            DataSet ds = new DataSet();
            if (!connected)
                DBOpen();

            lock (objforlock)
            {
                if (connected)
                {
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(strcmd, conn))
                        {
                            SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                            // Errors are swallowed here without resetting the connection, so a
                            // failure shows only as an empty DataSet.
                            adapter.Fill(ds);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return ds;
        }

        public string GetCardHolderName(string CardNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select CardHolderName from LogonCards where CardNo =@CardNo");
     
            // A null card number is sent as "". No matching card gives "" from GetFirstValue.
            return GetFirstValue(sql.ToString(), new SQLiteParameter("@CardNo", CardNo ?? ""));
        }

        public bool EditRecord(int ID,int status)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("update LogonClient ");
            sql.Append(" set DataStatus=");
            // Both ints are formatted into the SQL text. The method returns true only when at
            // least one row changed, so an unknown ID gives false.
            sql.Append( status.ToString());
            sql.Append(" where ID=");
            sql.Append(ID.ToString());

            return (this.ExecuteCMD(sql.ToString()) > 0);
        }

        /// <summary>
        /// 得到没有更新的数据
        /// </summary>
        /// <returns></returns>
        public DataSet GetRecordsWithoutUp()
        {
            StringBuilder sql = new StringBuilder();
            // Rows whose DataStatus is still 0; EditRecord changes that column by ID.
            sql.Append("select * from LogonClient where DataStatus=0");

            return GetQuery(sql.ToString());
        }

        /// <summary>
        /// 删除一张已经失效的卡
        /// </summary>
        /// <param name="CardNo"></param>
        public void DeleteCard(string CardNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("delete from  LogonCards where  ");
            sb.Append(" CardNo=@CardNo");
            // A card that is not present deletes nothing. SQL errors from ExecuteCMD reach the
            // caller.
            this.ExecuteCMD(sb.ToString(), new SQLiteParameter("@CardNo", CardNo ?? ""));
        }

        /// <summary>
        /// 修改指定卡的名称和描述
        /// </summary>
        public void UpdateCardInfo(string CardNo, string CardInfo, string CardHolder)
        {
            StringBuilder sb = new StringBuilder();
            // Existence is checked first, then an update or an insert runs as a separate command.
            // A failed count returns 0 and so takes the insert path.
            sb.Append("Select count(*) as existcount from LogonCards where  ");
            sb.Append(" CardNo=@CardNo");
            //如果已经存在，就更新
            if (GetFirstIntValue(sb.ToString(), new SQLiteParameter("@CardNo", CardNo ?? "")) > 0)
            {
                // The builder is reused, so Clear removes the count query before the update is
                // built.
                sb.Clear();
                sb.Append("update LogonCards set ");
                sb.Append("CardHolderName =@CardHolderName,");
                sb.Append("CardInfo =@CardInfo");
                sb.Append(" where  CardNo =@CardNo");
                this.ExecuteCMD(sb.ToString(),
                    new SQLiteParameter("@CardHolderName", CardHolder ?? ""),
                    new SQLiteParameter("@CardInfo", CardInfo ?? ""),
                    new SQLiteParameter("@CardNo", CardNo ?? ""));
                return;
            }
            //不存在，直接插入
            sb.Clear();
            sb.Append("insert into LogonCards (CardNo,CardHolderName,CardInfo) ");
            sb.Append("values(@CardNo,@CardHolderName,@CardInfo) ");

            // Null arguments are stored as "", the same as on the update path.
            this.ExecuteCMD(sb.ToString(),
                new SQLiteParameter("@CardNo", CardNo ?? ""),
                new SQLiteParameter("@CardHolderName", CardHolder ?? ""),
                new SQLiteParameter("@CardInfo", CardInfo ?? ""));
        }

    }
}
