/*
 * Command-line tool that reads and writes client settings, card entries and logon records. Main
 * makes one DataConn, hands the arguments to Run, and closes the connection on every path. A parse
 * error becomes the usage text and a SQLite error becomes its message, both with exit code 1. Run
 * picks a branch by the first argument and the exact argument count. Each setting branch writes
 * only when a value is given and then reads the stored value back to print it. Card branches keep
 * the CardReg entry for a card number and its database holder data in step.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace ClientConfig
{
    class Program
    {
        /// <summary>
        /// Printed by Fail when no branch matches or an argument cannot be parsed; the verbatim
        /// string keeps its line breaks and indents.
        /// </summary>
        static string Usage = @"usage: ClientConfig COMMAND
  info
  url [URL]
  group [GROUPID]
  mode [EDITION OUTOFTIME CARDLEAVE]
  card add CARDNO CONFIGKEY USER PASSWORD DOMAIN HOLDER INFO
  card show CARDNO
  card del CARDNO
  record [clear]
  records [ID STATUS]";

        /// <summary>
        /// A FormatException comes from int.Parse in the mode or records branch.
        /// </summary>
        static int Main(string[] args)
        {
            DataConn db = new DataConn();
            try
            {
                return Run(args, db);
            }
            catch (FormatException)
            {
                return Fail(Usage);
            }
            catch (SQLiteException e)
            {
                return Fail(e.Message);
            }
            finally
            {
                // Runs after the exception handlers too, so a connection opened by any branch is
                // closed before exit.
                db.DBClose();
            }
        }

        /// <summary>
        /// 执行一个命令，返回退出码
        /// </summary>
        static int Run(string[] args, DataConn db)
        {
            // Missing arguments become empty strings, so the comparisons below need no length
            // check; no arguments at all matches no branch and ends in the usage text.
            string command = args.Length > 0 ? args[0] : "";
            string sub = args.Length > 1 ? args[1] : "";
            if (command == "info" && args.Length == 1)
            {
                Console.WriteLine("CpuID: " + Computer.GetCpuID());
                Console.WriteLine("MacAddress: " + Computer.GetMacAddress());
                Console.WriteLine("DiskID: " + Computer.GetDiskID());
                Console.WriteLine("IPAddress: " + Computer.GetIPAddress());
                Console.WriteLine("UserName: " + Computer.GetUserName());
                Console.WriteLine("SystemType: " + Computer.GetSystemType());
                Console.WriteLine("TotalPhysicalMemory: " + Computer.GetTotalPhysicalMemory());
                Console.WriteLine("ComputerName: " + Computer.GetComputerName());
                Console.WriteLine("Domain: " + Computer.GetDomain());
                return 0;
            }
            if (command == "url" && args.Length <= 2)
            {
                // With a value, the write must succeed before anything is shown; without one this
                // branch only reads.
                if (args.Length == 2 && !CardReg.SetUrl(sub))
                {
                    return Fail("cannot write the url");
                }
                Console.WriteLine("SeverUrl: " + CardReg.GetUrl());
                return 0;
            }
            if (command == "group" && args.Length <= 2)
            {
                if (args.Length == 2 && !CardReg.SetGroupID(sub))
                {
                    return Fail("cannot write the group");
                }
                Console.WriteLine("GroupID: " + CardReg.GetGroupID());
                return 0;
            }
            if (command == "mode" && (args.Length == 1 || args.Length == 4))
            {
                // The && chain parses and writes one value at a time. A non-number third argument
                // therefore throws only after Edition and OutofTime were written, and a failed
                // write skips the later writes.
                if (args.Length == 4 && !(CardReg.WriteValue_WinConfig("Edition", int.Parse(args[1]))
                    && CardReg.WriteValue_WinConfig("OutofTime", int.Parse(args[2]))
                    && CardReg.WriteValue_WinConfig("CardLeave", int.Parse(args[3]))))
                {
                    return Fail("cannot write the mode");
                }
                int edition, method1, method2;
                // Reads the three values back in the order they are written above.
                CardReg.GetValue(out edition, out method1, out method2);
                Console.WriteLine("Edition: " + edition);
                Console.WriteLine("OutofTime: " + method1);
                Console.WriteLine("CardLeave: " + method2);
                return 0;
            }
            if (command == "card" && sub == "add" && args.Length == 9)
            {
                string cardno = args[2];
                // Arguments by position: 2 card number, 3 config key, 4 user, 5 password, 6
                // domain, 7 holder, 8 info.
                CardMem card = new CardMem(args[3], args[4], args[5], args[6]);
                // The check derived from the card number goes into the bytes, so decoding them
                // under another number fails.
                if (!CardReg.WriteValue_CardKey(cardno, card.ToBytes(card.GetCardUIDCheck(cardno))))
                {
                    return Fail("cannot write the card " + cardno);
                }
                // Runs after the card bytes are stored, so a SQLiteException here reaches Main as
                // exit 1 while the bytes stay stored; info and holder are passed in that order.
                db.UpdateCardInfo(cardno, args[8], args[7]);
                Console.WriteLine("Card " + cardno + " added");
                return 0;
            }
            if (command == "card" && sub == "show" && args.Length == 3)
            {
                string cardno = args[2];
                // DecodeAllBytes fills this empty instance and returns false for a card that was
                // never stored, was deleted, or was stored under another number.
                CardMem card = new CardMem(0);
                if (!card.DecodeAllBytes(CardReg.GetbytesValue(cardno), card.GetCardUIDCheck(cardno)))
                {
                    return Fail("no valid card " + cardno);
                }
                Console.WriteLine("CardType: " + card.CardType);
                Console.WriteLine("ConfigKey: " + card.ConfigKey);
                Console.WriteLine("UserName: " + card.UserName);
                Console.WriteLine("Password: " + card.Password);
                Console.WriteLine("Domain: " + card.Domain);
                Console.WriteLine("Server: " + card.Server);
                Console.WriteLine("ValidDate: " + card.ValidDate);
                Console.WriteLine("CardHolderName: " + db.GetCardHolderName(cardno));
                return 0;
            }
            if (command == "card" && sub == "del" && args.Length == 3)
            {
                // Both stores are cleared before the result is checked, so the database entry goes
                // even when CardReg had no card.
                bool deleted = CardReg.DelValue_Card(args[2]);
                db.DeleteCard(args[2]);
                if (!deleted)
                {
                    return Fail("no card " + args[2]);
                }
                Console.WriteLine("Card " + args[2] + " deleted");
                return 0;
            }
            if (command == "record" && (args.Length == 1 || (args.Length == 2 && sub == "clear")))
            {
                if (args.Length == 2)
                {
                    // The clear comes before the read, so the printed DateTime is the value left
                    // after clearing.
                    CardReg.ClearValues();
                }
                Console.WriteLine("DateTime: " + CardReg.GetRecordDateTime());
                return 0;
            }
            if (command == "records" && (args.Length == 1 || args.Length == 3))
            {
                // This is the only branch that opens the connection explicitly before using it.
                if (!db.DBOpen())
                {
                    return Fail("cannot open the database");
                }
                // A false result, such as for an id with no row, is reported as "no record" and
                // nothing is listed.
                if (args.Length == 3 && !db.EditRecord(int.Parse(args[1]), int.Parse(args[2])))
                {
                    return Fail("no record " + args[1]);
                }
                // An empty table set counts as a read failure; otherwise each row prints its
                // columns tab-separated.
                DataSet ds = db.GetRecordsWithoutUp();
                if (ds.Tables.Count == 0)
                {
                    return Fail("cannot read the records");
                }
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                }
                return 0;
            }
            return Fail(Usage);
        }

        /// <summary>
        /// Messages go to standard output, the same stream as results, and every failure exits with
        /// 1.
        /// </summary>
        static int Fail(string message)
        {
            Console.WriteLine(message);
            return 1;
        }
    }
}
