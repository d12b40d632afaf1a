/*
 * Turns the command-line arguments into an operation code and an optional data string, validates
 * them and runs the matching operation. Execute calls CheckArgs, builds an instance and calls Run.
 * Run passes codes 4 and 1 to UpdateDatabaseListCommand and only logs the others. Validation
 * failures throw to the caller, which is Program.Main.
 */
using System;

namespace EVVOTIA.V5.JLUS.Client
{
    public class JlusCommand
    {
        private static void CheckArgs(string[] args, out int opCode, out string opData)
        {
            // No arguments at all means the database-list update, code 4.
            if (args.Length == 0)
            {
                opCode = Opt_UpdateDatabaseList;
                opData = "";
                return;
            }

            // A non-numeric first argument makes int.Parse throw.
            opCode = int.Parse(args[0]);

            int minLen = 0;

            // minLen sets both the argument count and the data length: 0 allows only the code,
            // otherwise the code plus data is required.
            switch (opCode)
            {
                case Opt_QueryInformation:
                case Opt_UpdateDatabaseList:
                case Opt_SilentNoPwdList:
                    minLen = 0;
                    break;

                case Opt_LoginAndQueryInfo:
                case Opt_LoginAndUpdateData:
                    minLen = MinPasswordLength;
                    break;

                case Opt_UploadProductData:
                case Opt_UploadPricingData:
                    minLen = MinPrivilegeCodeLength;
                    break;

                default:
                    throw new Exception("Unknown operation code");
            }

            if (args.Length < ((minLen == 0) ? 1 : 2))
            {
                throw new Exception("A required parameter(s) was not provided");
            }

            if (args.Length > ((minLen == 0) ? 1 : 2))
            {
                throw new Exception("Unexpected parameter(s) passed");
            }

            // For example, "6 abc" passes the count checks, but "abc" has 3 characters, below
            // MinPasswordLength 10, so it throws.
            if ((minLen > 0) && (args[1].Length < minLen))
            {
                throw new Exception("Operation data (2nd parameter) is too short");
            }

            opData = (minLen == 0) ? "" : args[1];
        }

        public static int Execute(string[] args)
        {
            string data;
            int opcode;

            CheckArgs(args, out opcode, out data);

            return (new JlusCommand(opcode, data)).Run();
        }

        #region Implementation

        public int OptionCode { get; private set; }
        public string OptionData { get; private set; }


        private JlusCommand(int opCode, string opData)
        {
            OptionCode = opCode;
            OptionData = opData;
        }

        private int Run()
        {
            Program.Log.InfoFormat("Dispatching opcode {0} with data=\"{1}\"", OptionCode, OptionData);

            // Codes that pass validation but have no case here still return 0.
            switch (OptionCode)
            {
                case Opt_UpdateDatabaseList:
                case Opt_SilentNoPwdList:
                    return UpdateDatabaseListCommand.Execute();

                default:
                    Program.Log.WarnFormat("Opcode {0} is not supported. The request will be ignored.", OptionCode);
                    break;
            }

            return 0;
        }

        #endregion
        #region

        const int Opt_SilentNoPwdList = 0x1;
        const int Opt_LoginAndQueryInfo = 0x2;
        const int Opt_UploadProductData = 0x3;
        const int Opt_UpdateDatabaseList = 0x4;
        const int Opt_QueryInformation = 0x5;
        const int Opt_LoginAndUpdateData = 0x6;
        const int Opt_UploadPricingData = 0x7;

        const int MinPrivilegeCodeLength = 3;

        const int MinPasswordLength = 10;

        #endregion
    }
}
