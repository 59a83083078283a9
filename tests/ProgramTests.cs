/*
 * Tests the program end to end in a fresh temporary folder, which is both its working folder and
 * where it reads and writes files. WriteInputs supplies the two CSV inputs, WritesAverageWeek also
 * builds the SQLite file that the SqlClient stub opens, and Run starts the built program in a
 * pseudo-terminal and returns what it printed. The checks then read avg.csv or look at the printed
 * error text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Xunit;

namespace 统计手机数据_一个月平均到一个星期.Tests
{
    public class ProgramTests
    {
        //非 Windows 下程序的固定路径就是工作目录中的文件名
        private static string folder = @"E:\MobileData\手机基站分时段统计_2017\";
        /// <summary>
        /// These are the six identifying columns before the data. sum.csv follows them with 168
        /// hourly columns, numbered 0 to 167, and count.csv with 7 day columns.
        /// </summary>
        private static string head = "JZ_Number,lng,lat,lac,cid,loc_ID,";

        /// <summary>
        /// 写入两个基站的 sum.csv 和 count.csv：1001 每小时为 小时+1，星期天天数为 0；1002 每小时为 8，每天 4 天
        /// </summary>
        private static void WriteInputs(string dir)
        {
            // Hour column h is day×24+hour. For 1001 it holds h+1, so day 2 hour 2 is column 50
            // with value 51.
            File.WriteAllText(Path.Combine(dir, folder + "sum.csv"),
                head + string.Join(",", Enumerable.Range(0, 168)) + "\n"
                + "1001,114.3,30.5,27001,3301,L1," + string.Join(",", Enumerable.Range(1, 168)) + "\n"
                + "1002,114.4,30.6,27001,3302,L2," + string.Join(",", Enumerable.Repeat(8, 168)) + "\n");
            File.WriteAllText(Path.Combine(dir, folder + "count.csv"),
                head + "0,1,2,3,4,5,6\n"
                + "1001,114.3,30.5,27001,3301,L1,4,4,5,5,4,3,0\n"
                + "1002,114.4,30.6,27001,3302,L2,4,4,4,4,4,4,4\n");
        }

        /// <summary>
        /// 在终端中运行程序（标准输入关闭，其结束回答最后的 ReadKey），返回输出
        /// </summary>
        private static string Run(string dir)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "统计手机数据_一个月平均到一个星期.dll");
            // The util-linux script command runs the -c command under a pseudo-terminal. -q hides
            // its own messages, -e passes on the child's exit code, and the typescript goes to
            // /dev/null.
            ProcessStartInfo info = new ProcessStartInfo("script");
            info.ArgumentList.Add("-qec");
            info.ArgumentList.Add("dotnet \"" + dll + "\"");
            info.ArgumentList.Add("/dev/null");
            info.WorkingDirectory = dir;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            Process process = Process.Start(info);
            // Input is closed before reading so the program's final key wait sees end of input,
            // and ReadToEnd then returns when the program exits.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void WritesAverageWeek()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The file must exist in dir before the run, because the stub opens <database>.db
            // read-only from the working folder and cannot create it.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(dir, "WuHan_GSM201603.db")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // The table schema comes from jzd201703.sql in the test output folder. The two
                // inserted ids match the two CSV rows.
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "jzd201703.sql"))
                    + "INSERT INTO jzd201703 VALUES (1001, 114.3, 30.5, '27001', '3301'), (1002, 114.4, 30.6, '27001', '3302');";
                command.ExecuteNonQuery();
            }
            WriteInputs(dir);

            Run(dir);

            string[] avg = File.ReadAllLines(Path.Combine(dir, folder + "avg.csv"));
            string[] row1 = avg[1].Split(',');
            string[] row2 = avg[2].Split(',');
            Assert.Equal("1001,114.3,30.5,27001,3301,L1", string.Join(",", row1.Take(6)));
            Assert.Equal("1.5", row1[6 + 5]);   //星期一 5 点：6 / 4
            Assert.Equal("10.2", row1[6 + 50]); //星期三 2 点：51 / 5
            Assert.Equal("0", row1[6 + 150]);   //星期天天数为 0
            Assert.Equal("2", row2[6 + 150]);   //1002 星期天：8 / 4
        }

        [Fact]
        public void ReportsMissingDatabase()
        {
            // No database file is created here, so opening it read-only fails. The program must
            // print its connection error and write no avg.csv.
            string dir = Directory.CreateTempSubdirectory().FullName;
            WriteInputs(dir);

            string output = Run(dir);

            Assert.Contains("链接错误", output);
            Assert.Contains("数据库连接错误，按任意键退出", output);
            Assert.False(File.Exists(Path.Combine(dir, folder + "avg.csv")));
        }
    }
}
