/*
 * Prompts for a login and password, connects to a local PostgreSQL database with them, then runs
 * each line of cmd.sql as its own command and reports how many ran. A shared timer prints progress
 * dots while connecting and while each command executes, and StopDotts and ClearLine halt it.
 * Failed logins, an unreachable server and other errors each get their own message, and the
 * connection and file are closed in the finally block.
 */
using System;
using Npgsql;
using System.IO;
using System.Threading;

namespace Installer
{
    class Program
    {
        private static Timer dotts;

        static Program()
        {
            // Infinite due time keeps the timer idle until Change starts it, after which it writes
            // one dot every 500 ms.
            dotts = new Timer(Console.Write, ".", Timeout.Infinite, 500);
        }

        static void Main(string[] args)
        {
            Console.Write("Login: ");
            string login = Console.ReadLine();
            Console.Write("Hasło: ");
            string pass = Console.ReadLine();

            int count = 0;
            var connBuilder = new NpgsqlConnectionStringBuilder("Server=127.0.0.1;Port=5432;Database=talmelia;");
            connBuilder["User Id"] = login;
            connBuilder["Password"] = pass;
            string connStr = connBuilder.ConnectionString;
            NpgsqlConnection conn = null;
            StreamReader commands = null;
            try
            {
                conn = new NpgsqlConnection(connStr);
                Console.Write("Łączenie ");
                dotts.Change(500, 500);
                conn.Open();
                StopDotts();
                Console.WriteLine("Połączono!");

                string cmdData = null;
                commands = new System.IO.StreamReader("cmd.sql");
                // Each line is sent as a whole statement, so a statement must fit on one line.
                while ((cmdData = commands.ReadLine()) != null)
                {
                    var cmd = new NpgsqlCommand(cmdData, conn);
                    Console.Write(++count + " ");
                    dotts.Change(500, 500);
                    cmd.ExecuteNonQuery();
                    Thread.Sleep(100);
                    // Wipes the counter and dots, so the next command's number reuses the same
                    // console line.
                    ClearLine();
                    cmd.Dispose();
                }
                Console.WriteLine("Pomyślnie zaktualizowano ({0})", count);
            }
            catch (NpgsqlException nex)
            {
                // Only a server error carries a SQLSTATE; a refused connection has none.
                string code = nex is PostgresException ? ((PostgresException)nex).SqlState : "";
                // SQLSTATE class 28 is invalid authorization, and an empty code means the server
                // never replied.
                if (code.StartsWith("28"))
                    Console.WriteLine("\nBłędny login lub hasło!");
                else if (code.Length == 0)
                    Console.WriteLine("\nServer nie odpowiada");
                else
                    Console.WriteLine(" Error: {0}", nex.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("\nUnexpected Error: {0}\n", e.Message);
            }
            finally
            {
                // Stops the dots even when an exception skipped the earlier stop.
                StopDotts();
                if (conn != null) conn.Close();
                if (commands != null) commands.Close();
            }

            Console.WriteLine("Zamykanie...");
            Console.ReadKey();
        }

        private static void StopDotts()
        {
            dotts.Change(-1, -1);
            Console.WriteLine();
        }

        private static void ClearLine()
        {
            Console.SetCursorPosition(0, Console.CursorTop);
            // One less than the window width keeps the blank run from wrapping onto the next line.
            Console.Write(new string(' ', Console.WindowWidth - 1));
            Console.SetCursorPosition(0, Console.CursorTop);
            dotts.Change(-1, -1);
        }
    }
}
