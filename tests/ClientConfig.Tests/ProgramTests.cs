/*
 * Runs the built ClientConfig.exe under mono as a separate process for each command and checks its
 * standard output and exit code. Settings, cards and database rows persist between runs and
 * between tests. Each test therefore writes values made distinct by a Guid, a random number or a
 * card number of its own, and reads them back in a later run. Some tests also set up or inspect
 * state directly through CardReg and DataConn in the test process.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ClientConfig.Tests
{
    /// <summary>
    /// Each job through the program's Main, run as a user runs it
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Each argument is wrapped in double quotes so a value with spaces stays one argument.
        /// Output is read to the end before WaitForExit, since waiting first could block once the
        /// pipe buffer fills.
        /// </summary>
        static int Run(out string output, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ClientConfig.exe \"" + string.Join("\" \"", args) + "\"");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return program.ExitCode;
            }
        }

        [Theory]
        [InlineData("url")]
        [InlineData("group")]
        public void UrlAndGroupAreWrittenAndReadBack(string command)
        {
            string output;
            // A Guid keeps the value unlike anything an earlier run stored, so finding it proves
            // this write.
            string value = "http://localhost/" + Guid.NewGuid();
            Assert.Equal(0, Run(out output, command, value));
            Run(out output, command);
            Assert.Contains(value, output);
        }

        [Fact]
        public void ModeIsWrittenAndReadBack()
        {
            string output;
            // The three values differ, so a value shown under the wrong name fails a check.
            int n = new Random().Next(1000);
            Assert.Equal(0, Run(out output, "mode", n.ToString(), (n + 1).ToString(), (n + 2).ToString()));
            Run(out output, "mode");
            Assert.Contains("Edition: " + n, output);
            Assert.Contains("OutofTime: " + (n + 1), output);
            Assert.Contains("CardLeave: " + (n + 2), output);
        }

        [Fact]
        public void CardAddThenShowGivesItsFieldsAndHolder()
        {
            string output;
            // 3000000001 exceeds Int32.MaxValue (2147483647) but fits in a UInt32; "Alice" is the
            // holder and "desk 1" the info.
            Assert.Equal(0, Run(out output, "card", "add", "3000000001", "KEY", "alice", "pw", "CORP", "Alice", "desk 1"));
            Assert.Equal(0, Run(out output, "card", "show", "3000000001"));
            Assert.Contains("ConfigKey: KEY", output);
            Assert.Contains("UserName: alice", output);
            Assert.Contains("Password: pw", output);
            Assert.Contains("Domain: CORP", output);
            Assert.Contains("CardHolderName: Alice", output);

            //同一张卡再加一次，持卡人被更新
            Run(out output, "card", "add", "3000000001", "KEY", "alice", "pw", "CORP", "Bob", "desk 2");
            Run(out output, "card", "show", "3000000001");
            Assert.Contains("CardHolderName: Bob", output);

            //数据库写不进去时，不能报成功
            string dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "CardLogonData8.db");
            // With the database file moved away, the database write must fail and the run must
            // exit 1. The finally block deletes any file created at that path meanwhile, then
            // restores the original.
            File.Move(dbFile, dbFile + ".bak");
            try
            {
                Assert.Equal(1, Run(out output, "card", "add", "3000000003", "KEY", "carol", "pw", "CORP", "Carol", "desk 3"));
            }
            finally
            {
                File.Delete(dbFile);
                File.Move(dbFile + ".bak", dbFile);
            }
        }

        [Fact]
        public void CardShowFailsForACardNeverAddedOrDeleted()
        {
            string output;
            // 3000000009 is used by no other test, so no run stores it.
            Assert.Equal(1, Run(out output, "card", "show", "3000000009"));
            Assert.Contains("no valid card", output);

            Run(out output, "card", "add", "3000000002", "KEY", "bob", "pw", "CORP", "Bob", "desk 2");
            Assert.Equal(0, Run(out output, "card", "del", "3000000002"));
            Assert.Equal(1, Run(out output, "card", "show", "3000000002"));
        }

        [Fact]
        public void RecordShowsTheLogonDateTimeUntilCleared()
        {
            string output;
            string when = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Writes straight to the key path the record command reads; millisecond precision
            // keeps it unlike an older value.
            CardReg.WriteValue("DateTime", when, @"Software\MIREVIK\WinLogon\Record");
            Assert.Equal(0, Run(out output, "record"));
            Assert.Contains(when, output);

            Assert.Equal(0, Run(out output, "record", "clear"));
            // The clear run prints the DateTime read after clearing, so the old value must be
            // gone.
            Assert.DoesNotContain(when, output);
        }

        [Fact]
        public void RecordsListsRowsNotUploadedUntilTheirStatusIsSet()
        {
            string output;
            string waiting = Guid.NewGuid().ToString(), uploaded = Guid.NewGuid().ToString();
            DataConn db = new DataConn();
            string insert = "insert into LogonClient (CardNo,UserName,DateTime,Result,DataStatus) values ('1',@UserName,'2026-12-15','1',@DataStatus)";
            // The cast to object picks the SQLiteParameter(name, value) constructor, because a
            // bare literal 0 converts to DbType and would select the (name, DbType) overload
            // instead.
            db.ExecuteCMD(insert, new SQLiteParameter("@UserName", waiting), new SQLiteParameter("@DataStatus", (object)0));
            // Read on the same connection right after the first insert, so this is the id of the
            // status-0 row.
            string id = db.GetFirstValue("select last_insert_rowid()");
            db.ExecuteCMD(insert, new SQLiteParameter("@UserName", uploaded), new SQLiteParameter("@DataStatus", (object)1));
            db.DBClose();

            //新实例不先打开连接也能查到
            DataConn fresh = new DataConn();
            // A new DataConn, queried without DBOpen, must still find the status-0 row exactly
            // once.
            Assert.Single(fresh.GetRecordsWithoutUp().Tables[0].Select("UserName='" + waiting + "'"));
            fresh.DBClose();

            Assert.Equal(0, Run(out output, "records"));
            Assert.Contains(waiting, output);
            Assert.DoesNotContain(uploaded, output);

            // The list is printed after the edit, so setting status 1 must drop that row from it.
            Assert.Equal(0, Run(out output, "records", id, "1"));
            Assert.DoesNotContain(waiting, output);

            // An id with no row makes EditRecord fail and the run exit 1.
            Assert.Equal(1, Run(out output, "records", "999999999", "1"));
        }

        [Fact]
        public void InfoReadsThisMachine()
        {
            string output;
            Assert.Equal(0, Run(out output, "info"));
            // None of the info lines may contain the text "unknow".
            Assert.DoesNotContain("unknow", output);
        }
    }
}
