/*
 * Averages per-hour mobile base-station traffic over one week from monthly totals, writing the
 * results to a CSV file. Main first loads the station table from SQL Server to get the column
 * layout, then reads the hourly sums CSV and the per-station counts CSV. It builds an empty typed
 * table with the station columns plus 168 hour columns. average divides each station's 168 sums by
 * that station's count for the matching weekday and fills the empty table, which SaveDT2CSV writes
 * out. The sums CSV must list its columns in the same order as the typed table, because rows are
 * copied by position.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.IO;
using System.Text;


namespace 统计手机数据_一个月平均到一个星期
{
    class Program
    {
        #region 定义变量
        /// <summary>
        /// Hours in one week (7 × 24); hour columns are named "0" to "167".
        /// </summary>
        private static int n_hours = 168;
        private static string outPath01 = @"E:\MobileData\手机基站分时段统计_2017\sum.csv";
        private static string outPath02 = @"E:\MobileData\手机基站分时段统计_2017\avg.csv";
        private static string outPath03 = @"E:\MobileData\手机基站分时段统计_2017\count.csv";
        private static int[] weekday01 = { 0, 13 };//星期一0-13
        /// <summary>
        /// Each pair holds the first and last hour index of one day within the 168-hour week, e.g.
        /// Tuesday is 24 to 47.
        /// </summary>
        private static int[] weekday02 = { 24, 47 };//星期二0-23
        private static int[] weekday03 = { 48, 71 };//星期三0-23
        private static int[] weekday04 = { 72, 95 };//星期四0-23
        private static int[] weekday05 = { 96, 119 };//星期五0-23
        private static int[] weekday06 = { 120, 143 };//星期六0-23
        private static int[] weekday07 = { 144, 167 };//星期天0-23
        #endregion

        #region 主函数
        static void Main(string[] args)
        {
            //光标不可见
            Console.CursorVisible = false;
            #region 数据库链接
            //1建立连接
            string nDatabase = "WuHan_GSM" + "201603";

            // Set by SQLconnecting; the connection object is returned even when opening failed, so
            // this flag is the only success signal.
            bool Open = false;
            SqlConnection connection = SQLconnecting(nDatabase, out Open);
            //2初始化命令
            string commandText;
            SqlCommand command;


            //------------------读取所有Jzd中数据（JZ_Number,lng,lat,lac,cid）-------------     
            if (!Open)
            {
                Console.WriteLine("————数据库连接错误，按任意键退出。————");
                Console.ReadKey();
                return;
            }

            command = new SqlCommand();//执行命令
            commandText = "SELECT * FROM jzd201703";//表名jzd
            command.Connection = connection; //找到要连接的数据库
            command.CommandText = commandText; //找到要对数据库操作的命令
            // Timeout in seconds, allowing a long read of the whole station table.
            command.CommandTimeout = 3000; //超时设置
            SqlDataReader reader = command.ExecuteReader();//SqlDataReader, 它为构造数据结果集提供数据流
            System.Data.DataTable jz = new System.Data.DataTable();
            jz.Columns.Add("JZ_Number", typeof(Int64));//整型
            jz.Columns.Add("lng", typeof(double));//浮点
            jz.Columns.Add("lat", typeof(double));
            jz.Columns.Add("lac", typeof(string));
            jz.Columns.Add("cid", typeof(string));
            // Present only so the schema matches the CSV layout; the read loop never fills it, so
            // it stays DBNull.
            jz.Columns.Add("loc_ID", typeof(string));
            while (reader.Read())
            {
                DataRow nRow = jz.NewRow();
                // Only the first five result columns are read, in position order, so the SELECT's
                // column order must be JZ_Number, lng, lat, lac, cid.
                nRow[0] = Convert.ToInt64(reader[0]);
                nRow[1] = Convert.ToDouble(reader[1]);
                nRow[2] = Convert.ToDouble(reader[2]);
                nRow[3] = Convert.ToString(reader[3]);
                nRow[4] = Convert.ToString(reader[4]);
                jz.Rows.Add(nRow);
            }
            reader.Close();
            connection.ResetStatistics();
            #endregion
            #region 提取文件中的table
            DataTable nDT = ReadCsv2DT(outPath01);//总和
            DataTable nDT_count = ReadCsv2DT(outPath03);//基站数

            // The 168 zero-filled hour columns give the result table its typed schema.
            DataTable nDT_avg = createDT(jz, n_hours,typeof(double));//平均值
            // Clone keeps only the schema and drops the copied station rows, so average adds
            // exactly one row per row of the sums file.
            nDT_avg = nDT_avg.Clone();
            Console.WriteLine("————table建立完成！————");
            #endregion

            Console.WriteLine("————统计完成————");

            //计算平均值
            average(nDT, nDT_count, ref nDT_avg);
            SaveDT2CSV(nDT_avg, outPath02);

            Console.WriteLine("————all done!————");
            Console.ReadKey();
        }

        #endregion
        #region 定义子函数
        /// <summary>
        /// 根据已有的table产生新的table
        /// </summary>
        /// <param name="jz">需共用的大表</param>
        /// <param name="n">新table需要的列数</param>
        /// <param name="type">数据类型</param>
        /// <returns></returns>
        private static DataTable createDT(DataTable jz, int n, Type type)
        {
            // Copy brings both schema and rows, so each station row gets all n new columns.
            DataTable nDT = jz.Copy();
            for (int i = 0; i < n; i++)
            {
                nDT.Columns.Add(i.ToString(), type);
            }
            for (int i = 0; i < nDT.Rows.Count; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // Zero-fills every hour cell, so a row with no later data has 0 instead of
                    // DBNull.
                    nDT.Rows[i][j.ToString()] = 0;
                }
            }
            Console.WriteLine("create DT:{0}*{1}",nDT.Rows.Count, n);
            return nDT;
        }

        /// <summary>
        /// 数据库链接
        /// </summary>
        /// <param name="name">数据库名</param>
        /// <param name="Open">返回是否链接成功</param>
        /// <returns></returns>
        private static SqlConnection SQLconnecting(string name, out bool Open)
        {
            string connectionString = "server=localhost;database=" + name + ";Integrated Security=True ";//链接字符串
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();//打开数据库
                Open = true;
                Console.WriteLine("————成功链接数据库：" + name + "————");
            }
            catch (Exception e)
            {
                Console.WriteLine("————链接错误：" + e.Message + "————");
                Open = false;
            }
            // Returned whether or not Open succeeded; callers must check the out flag before using
            // it.
            return connection;
        }

        #region 计算平均值

        /// <summary>
        /// Rewrites each sums row in place, then copies it into nDT_avg by position. The count row
        /// is chosen by JZ_Number, and hour j uses count column j / 24. For example, hour 30 falls
        /// in the j &lt; 48 block, so it uses column "1"; a sum of 120 with a count of 4 gives 30.
        /// </summary>
        private static void average(DataTable nDT, DataTable nDT_count, ref DataTable nDT_avg)
        {
            Console.WriteLine("————开始计算平均值————");
            for (int i = 0; i < nDT.Rows.Count; i++)
            {
                DataRow nRow = nDT.Rows[i];
                nRow.BeginEdit();
                string nNumber = nDT.Rows[i]["JZ_Number"].ToString();
                // Quotes are doubled so a station number containing ' still forms a valid filter
                // literal; only dr[0] is used afterwards.
                DataRow[] dr = nDT_count.Select("JZ_number = '" + nNumber.Replace("'", "''") + "'");
                for (int j = 0; j < n_hours; j++)
                {
                    if (j < 24)
                    {
                        // A zero or negative count writes 0 instead of dividing.
                        if (Convert.ToInt32(dr[0]["0"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["0"]);
                        else
                            nRow[j.ToString()] = 0;
                    }
                    else if (j < 48)
                    {
                        if (Convert.ToInt32(dr[0]["1"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["1"]);
                        else nRow[j.ToString()] = 0;
                    }
                    else if (j < 72)
                    {
                        if (Convert.ToInt32(dr[0]["2"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["2"]);
                        else nRow[j.ToString()] = 0;
                    }
                    else if (j < 96)
                    {
                        if (Convert.ToInt32(dr[0]["3"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["3"]);
                        else nRow[j.ToString()] = 0;
                    }
                    else if (j < 120)
                    {
                        if (Convert.ToInt32(dr[0]["4"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["4"]);
                        else nRow[j.ToString()] = 0;
                    }
                    else if (j < 144)
                    {
                        if (Convert.ToInt32(dr[0]["5"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["5"]);
                        else nRow[j.ToString()] = 0;
                    }
                    else if (j < n_hours)
                    {
                        if (Convert.ToInt32(dr[0]["6"]) > 0)
                            nRow[j.ToString()] = Convert.ToDouble(nRow[j.ToString()]) / Convert.ToDouble(dr[0]["6"]);
                        else nRow[j.ToString()] = 0;
                    }
                }
                nRow.EndEdit();
                DataRow newRow = nDT_avg.NewRow();
                // Copying ItemArray converts the CSV strings into the typed columns (Int64,
                // double), so every field must parse as its target type.
                newRow.ItemArray = nRow.ItemArray;
                nDT_avg.Rows.Add(newRow);
                //计算百分比
                Console.SetCursorPosition(0, Console.CursorTop);
                // Integer percentage of rows already processed; with 200 rows, i = 50 prints 25.
                Console.Write("已完成：{0}%", (100 * i / nDT.Rows.Count));
            }
            Console.WriteLine();
            Console.WriteLine("————完成计算平均值————");
        }
        #endregion

        #region 保存Datatable到csv

        /// <summary>    
        /// 导出DataTable数据到CSV文件    
        /// </summary>    
        /// <param name="dt">DataTable</param>    
        /// <param name="fullPath">CSV文件路径</param>   
        private static void SaveDT2CSV(DataTable dt, string fullPath)
        {
            FileInfo fi = new FileInfo(fullPath);
            if (!fi.Directory.Exists)
            {
                // Creates any missing folders so the FileStream below can open the path.
                fi.Directory.Create();
            }
            // FileMode.Create overwrites an existing file.
            FileStream fs = new FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
            string data = "";
            //写出列名称
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Column names are written without quoting or escaping.
                data += dt.Columns[i].ColumnName;
                if (i < dt.Columns.Count - 1)
                {
                    data += ",";
                }
            }
            sw.WriteLine(data);
            //写出各行数据        
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                data = "";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string str = dt.Rows[i][j].ToString();
                    // Embedded quotes are doubled first, so a"b becomes a""b, then gets wrapped as
                    // "a""b" because it still contains a quote.
                    str = str.Replace("\"", "\"\"");
                    // Fields are only wrapped in quotes when they contain a separator, quote or
                    // line break; other values are written unchanged.
                    if (str.Contains(',') || str.Contains('"')
                        || str.Contains('\r') || str.Contains('\n'))
                        str = string.Format("\"{0}\"", str);
                    data += str;
                    if (j < dt.Columns.Count - 1)
                    {
                        data += ",";
                    }
                }
                sw.WriteLine(data);
            }
            sw.Close();
            fs.Close();
        }
        #endregion

        #region 读取CSV文件到DataTable
        /// <summary>    
        /// 读取CSV文件到datatable中    
        /// </summary> 
        /// <param name="filename">csv文件完整路径</param>   
        /// <returns></returns>    
        private static DataTable ReadCsv2DT(string filename)
        {
            //新建表   
            DataTable dt = new DataTable();
            //读取stream    
            StreamReader sr = new StreamReader(filename);
            //读取第一行,recordLine为字符串,用stream读取会比较快    
            string recordLine = sr.ReadLine();
            //string行字符串分割并返回一个字符数组 
            //根据第一行从表头建立table   
            string[] tableHead = recordLine.Split(',');
            // Every column is untyped (string), so numeric values stay text until a consumer
            // converts them.
            for (int i = 0; i < tableHead.Length; i++)
            {
                // Each header field becomes a column name as written, so the header must contain
                // no duplicate names.
                dt.Columns.Add(tableHead[i]);
            }
            recordLine = "";
            while ((recordLine = sr.ReadLine()) != null)
            {
                DataRow newRow = dt.NewRow();   //表的一行作为单元类的对象   
                // The split is a plain comma split with no quote handling, so a quoted field
                // containing a comma spreads over several columns.
                string[] aryline = recordLine.Split(',');

                for (int i = 0; i < aryline.Length; i++)
                {
                    // A line with more fields than the header throws; a line with fewer leaves the
                    // remaining cells DBNull.
                    newRow[i] = aryline[i];    //  单元赋值
                }
                dt.Rows.Add(newRow); //表中加行
            }
            // Closing the reader also closes the file, so it is done only after the whole file has
            // been loaded into dt.
            sr.Dispose();
            return dt; //返回读取表
        }
        #endregion
        #endregion

    }
}
