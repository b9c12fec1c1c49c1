/*
 * Runs a single payment transaction from the command line. It checks twelve arguments, builds a
 * purchase-request XML string and passes it, with the numeric mode and type, to a native GUI
 * function. It then parses the bytes that function writes back and saves them as an XML response
 * file. Every failure path logs a line, writes a short plain-text message into that same response
 * file and returns -1, while success returns 0. The log and file helpers share one fixed folder
 * under the public user profile, and the log file is chosen by the current month.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.IO;

namespace innoEFT
{
    class Program
    {
        /// <summary>
        /// The two ints and the request string go in, and the native function writes its reply into
        /// the caller-supplied byte array, so the array's length bounds how much reply can be read
        /// back.
        /// </summary>
        [DllImport("innovEFT.dll", EntryPoint = "innovEFT_GUI")]
        public static extern int innovEFT_GUI(int TRANSACTION_MODE, int TRANSACTION_TYPE, string REQUEST_PARAMETERS, byte[] RESPONSE_PARAMETER);

        /// <summary>
        /// Expects arguments in this order: mode, type, transaction mode, base amount, discount,
        /// amount, currency, invoice, cashier ID, cashier name, POS reference and REF4; the exit
        /// code is 0 or -1.
        /// </summary>
        static int Main(string[] args)
        {
            // Bytes the native call does not fill stay zero, and the decoding step below trims
            // them off.
            byte[] responseParameter = new byte[15000];

            innoWritelog("inno_logfile", ":Main(): Inside innoEFT.exe");

            if (args.Length != 12)  //DataValidation
            {
                innoWritelog("inno_logfile", ":Main(): Invalid parameters : Arguments length != 12");
                innoCreateFile("uniPAY_response.xml", "INVALID PARAMETERS: NOT EQUALS 12");
                return -1;
            }

            int argswitch = -1, Purchase_Option = -1;

            //Mandatory Fields
            string transactionMode, baseAmount, discount, amount, currency, invoice, cashierID, cashierName, posReference, REF4, transactionTime;

            try
            {
                // Parse throws for non-numeric text such as "abc" and for values past the int
                // range such as "99999999999"; both cases land in the catch below.
                argswitch = Int32.Parse(args[0]);
                Purchase_Option = Int32.Parse(args[1]);
            }
            catch (Exception)
            {
                innoWritelog("inno_logfile", ":Main():Invalid Transaction Mode or Type : Couldn't able to convert the tMode or tType string into Integer");
                innoCreateFile("uniPAY_response.xml", "INVALID PARAMETERS: INVALID MODE/TYPE");
                return -1;
            }

            transactionMode = args[2];
            baseAmount = args[3];
            discount = args[4];
            amount = args[5];
            currency = args[6];
            invoice = args[7];
            cashierID = args[8];
            cashierName = args[9];
            posReference = args[10];
            REF4 = args[11];

            // The transaction time takes the invoice value unless the type is 1 or 2. For example,
            // type 2 with REF4 "103015" sends "103015" instead of the invoice.
            transactionTime = invoice;
            if (Purchase_Option == 1 || Purchase_Option == 2)
            {
                transactionTime = REF4;
            }

            // Amount and base amount may have at most 8 characters and the POS reference at most
            // 6, and all four numeric fields must be digits only. Discount has the digit rule but
            // no length limit. So "12345678" passes, while "123.45" fails on the '.'.
            if (!(amount.Length <= 8 && baseAmount.Length <= 8 && posReference.Length <= 6 && innoDigitCheck(baseAmount) != -1 && innoDigitCheck(discount) != -1 && innoDigitCheck(amount) != -1 && innoDigitCheck(posReference) != -1))
            {
                innoWritelog("inno_logfile", ":Main():Invalid Amount or Discount or Invoice Number");
                innoCreateFile("uniPAY_response.xml", "INVALID PARAMETERS: INVALID AMOUNT/INVOICE");
                return -1;
            }

            // The digit-checked fields are concatenated raw, and free-text fields go through
            // innoXmlText. The card, product, EMI, tracking and KYC parts are fixed text in the
            // template and do not depend on the arguments.
            String strXmlDocumentForTxn = 
                "<purchase-request> <TransactionInput ID=\"" + innoXmlText(transactionMode) + "\"> <Card> <IsManualEntry>false</IsManualEntry> <Track1>B1111111111111111^Test Card^15101260064</Track1> <Track2>1111111111111111=1510126644</Track2> <CardNumber>1111111111111111</CardNumber> <ExpirationDate> <MM>00</MM> <YY>00</YY> </ExpirationDate> <Dbc></Dbc> </Card> <Amount> <BaseAmount>"
                + baseAmount + "</BaseAmount> <discount>" + discount + "</discount><CurrencyCode>" + innoXmlText(currency) + "</CurrencyCode><Amnt>" + amount + "</Amnt></Amount> <Emi> <BankName>HDFC BANK</BankName> <Tenure>1</Tenure> </Emi> <POS> <POSReferenceNumber>" + posReference + "</POSReferenceNumber> <TransactionTime>" + innoXmlText(transactionTime)
                + "</TransactionTime> <Product> <Code>SK77736</Code> <unitPrice> <Value>40000</Value> <Currency>INR</Currency> <Quantity>4</Quantity> <MeasuringUnit>Kg</MeasuringUnit> <DiscountAmount>400</DiscountAmount> <PaidAmount>38600</PaidAmount> </unitPrice> </Product> <Product> <Code>SK123456</Code> <unitPrice> <Value>80000</Value> <Currency>INR</Currency> <Quantity>4</Quantity> <MeasuringUnit>Kg</MeasuringUnit> <DiscountAmount>400</DiscountAmount> <PaidAmount>79600</PaidAmount> </unitPrice> </Product> <User> <ID>"
                + innoXmlText(cashierID) + "</ID> <Name>" + innoXmlText(cashierName) + "</Name> </User> <TrackingNumber>818</TrackingNumber> </POS> <Kyc> <FirstName/> <LastName/> <Age/> <Sex/> <Email/> <Mobile/> <LandLine/> <Dob/> <MaritalStatus/> <State/> <City/> <PinCode/> </Kyc> </TransactionInput> </purchase-request>";

            try
            {
                innoWritelog("inno_logfile", ":Main():The Request XML is passed to innoEFT.dll ");
                // The native function's int result is not read; only an exception thrown by the
                // call takes the failure path.
                innovEFT_GUI(argswitch, Purchase_Option, strXmlDocumentForTxn, responseParameter);
            }
            catch (Exception)
            {
                innoWritelog("inno_logfile", ":Main():");
                innoWritelog("inno_logfile", ":Main():The passed Request XML format was incorrect");
                innoCreateFile("uniPAY_response.xml", "EXCEPTION! PLS CHECK LOG FILE");
                return -1;
            }
            //Send request parameter to dll; later store the result response in result object for parsing         
            String innoResponse = System.Text.Encoding.UTF8.GetString(responseParameter).TrimEnd('\0');

            // Of these placeholders, only responseCode and responseCodeSale change, and only when
            // parsing fails; they are written to the log, not to the response file.
            string responseCode = "A";      //Added 30072021
            string responseCodeSale = "A";
            string error_msg = "A";
            string Refered_By = "A";
            string Response_By = "A";
            string status_By = "A";
            string paymentMode = "A";
            string amount_By = "A";
            string brand = "A";
            string Terminal_ID = "A";
            string MerchantID = "A";
            string invoiceNo_By = "A";
            string cnpResp_By = "A";
            string nmiTransID_By = "A";
            string tenure_By = "A";

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the response does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            innoWritelog("inno_logfile", ":Main():XmlDocument created");

            try
            {
                doc.LoadXml(innoResponse);
            }
            catch (Exception)
            {
                // A parse failure is logged here but does not end the run; execution continues to
                // the save step with whatever the document holds.
                responseCode = "144";               //Purchase
                responseCodeSale = "Billing to Syrira integration modified or corrupted, contact your IT support"; //Purchase
            }
            innoWritelog("inno_logfile", ":Main():");
            innoWritelog("inno_logfile", ":Main():Response Code : ");
            innoWritelog("inno_logfile", responseCode);         //Purchase
            innoWritelog("inno_logfile", ":Main():responseCodeSale : "); //Purchase
            innoWritelog("inno_logfile", responseCodeSale);         //Purchase
            innoWritelog("inno_logfile", ":Main():");

            try
            {
                // Overwrites the same file name that the error helper writes, so a reader finds
                // either the response XML or a plain-text error message there.
                doc.Save(@"C:\" + "Users\\Public\\Syrira uniPAY NEXT\\" + "uniPAY_response.xml");
                innoWritelog("inno_logfile", ":Main():uniPAY_response.xml file created");
            }
            catch (Exception e)
            {
                innoWritelog("inno_logfile", ":Main():Open or Updating responseXML failed");
                innoWritelog("inno_logfile", e.ToString());
                innoCreateFile("uniPAY_response.xml", "Billing to Syrira integration modified or corrupted, contact your IT support");
                return -1;
            }

            return 0;
        }

        private static void innoWritelog(String fileName, String data)
        {
            DateTime dateTime = DateTime.Now;

            // The month goes into the name, so "inno_logfile" in July becomes
            // "inno_logfileEXE07.txt", and that file keeps growing in every later July.
            fileName = "C:\\" + "Users\\Public\\" + "Syrira uniPAY NEXT\\" + fileName + "EXE" + dateTime.ToString("MM") + ".txt";
            // Append mode creates the file if it is missing, and each call opens and closes it, so
            // no handle stays open between log lines.
            FileStream logFileWrite1 = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            StreamWriter sw = new StreamWriter(logFileWrite1);

            sw.WriteLine(data);
            sw.Flush();
            sw.Close();
            logFileWrite1.Close();
        }

        private static void innoCreateFile(String fileName, String data)
        {
            // Create mode truncates any existing file, so each message replaces the previous
            // contents instead of adding to them.
            FileStream fs = new FileStream(@"C:\Users\Public\Syrira uniPAY NEXT\" + fileName, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);

            sw.Write(data);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        private static string innoXmlText(string data)
        {
            // '&' is replaced first so that the '&' in the entities added afterwards is not
            // escaped a second time. For example, "A<B" becomes "A&lt;B". Double quotes are
            // escaped too, since the transaction mode is an attribute value.
            return data.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Returns -1 at the first non-digit and 0 otherwise; an empty string has no characters, so
        /// it returns 0 and passes the checks in Main.
        /// </summary>
        private static int innoDigitCheck(string data)
        {
            foreach (char chars in data)
            {
                if (!char.IsDigit(chars))
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Puts newChild in the place root held under root's parent. A root without a parent gives
        /// a null parent, and the ReplaceChild call then throws.
        /// </summary>
        private static void replaceChild(XmlElement newChild, XmlNode root)
        {
            XmlNode parent = root.ParentNode;
            parent.ReplaceChild(newChild, root);
        }
    }
}
