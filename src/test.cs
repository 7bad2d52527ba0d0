/*
 * Drives an ISO-8583 message codec from the command line: Main picks one routine by the first
 * argument, and each routine builds, formats, parses or exchanges messages and prints what it
 * finds. Most tests follow one pattern. They set up a Config, wrap it in an ISO8583II codec,
 * repeat a build, format and parse round trip n times, and print the elapsed milliseconds. The
 * server and client routines pair up over loopback TCP, and the build and createEnc helpers turn a
 * parsed request into the matching response. Static fields carry a connection counter, an action
 * code, a socket hand-off to session threads and an approval counter across calls.
 */
using System;
using System.IO;
using com.landalio.ISO8583;
using com.landalio.util;
  // for Quickly Hacked Socket test program
using System.Net.Sockets; // for Quickly Hacked Socket test program
using System.Net; // for Quickly Hacked Socket test program

namespace com.landalio.samples
{
/// <summary>
/// Holds only static entry points and helpers. The static fields below are shared by every server
/// session, so their values persist between connections for the life of the process.
/// </summary>
public class Test
{
    /// <summary>
    /// Counts accepted connections in server and enternetsrv. The build helpers zero-pad it into a
    /// six-digit reference, and log lines use it to tag responses. It is only incremented on the
    /// accepting thread.
    /// </summary>
    private static int nnn = 0;
    /// <summary>
    /// Action code that the build helpers place in field 39. It is set from the third command-line
    /// argument of server or enternetsrv, and stays 0 when that argument is absent or does not
    /// parse.
    /// </summary>
    private static int actcode = 0;
    /// <summary>
    /// Hand-off slot for session threads: enternetsrv stores each accepted socket here, and the new
    /// session thread copies it into a local and clears it. A ThreadStart delegate takes no
    /// arguments, so the socket has to travel this way.
    /// </summary>
    private static Socket tmpSock = null;
    /// <summary>
    /// Source of approval codes in createEnc0110. It starts at 1 and is bumped with Interlocked, so
    /// concurrent session threads each get a distinct value.
    /// </summary>
    private static int approvalCounter = 1;

    public Test(){}

    /// <summary>
    /// Dispatches on args[0] only. Every branch rechecks that args is non-null and non-empty, so no
    /// arguments or an unknown command fall through to the usage text. The whole array is passed to
    /// the chosen routine, which reads its own options from index 1 onward.
    /// </summary>
    public static void Main(String[] args)
    {
        Console.Out.WriteLine("ISO-8583 Test samples (C) Sample Vendor 2004-2008, http://www.vendor.example");

        if(args != null && args.Length > 0 && "test1".Equals(args[0]))
            test1(args);
        else if(args != null && args.Length > 0 && "testx100".Equals(args[0]))
            testx100(args);
        else if(args != null && args.Length > 0 && "test2".Equals(args[0]))
            test2(args);
        else if(args != null && args.Length > 0 && "test3".Equals(args[0]))
            test3(args);
        else if(args != null && args.Length > 0 && "test4".Equals(args[0]))
            test4(args);
        else if(args != null && args.Length > 0 && "test5".Equals(args[0]))
            test5(args);
        else if(args != null && args.Length > 0 && "client".Equals(args[0]))
            client(args);
        else if(args != null && args.Length > 0 && "server".Equals(args[0]))
            server(args);
        else if(args != null && args.Length > 0 && "tlvlvt".Equals(args[0]))
            tlvlvt(args);
        else if(args != null && args.Length > 0 && "license".Equals(args[0]))
            license(args);
        else if(args != null && args.Length > 0 && "test0800".Equals(args[0]))
            test0800(args);
        else if(args != null && args.Length > 0 && "testlvarx".Equals(args[0]))
            testlvarx(args);
        else if(args != null && args.Length > 0 && "testbitmap".Equals(args[0]))
            testbitmap(args);
        else if(args != null && args.Length > 0 && "enternetsrv".Equals(args[0]))
            enternetsrv(args);
        else if(args != null && args.Length > 0 && "enternetcli".Equals(args[0]))
            enternetcli(args);
        else if(args != null && args.Length > 0 && "testhcom".Equals(args[0]))
            testhcom(args);
        else
        {
            // Each usage line lists the options in the index order the routine reads them. For
            // example, testx100 reads the version at index 1, the count at 2 and nodebug at 3.
            Console.Out.WriteLine("Usage: isotest cmd opt1 opt2 opt3 opt4");
            Console.Out.WriteLine(" test1: isotest test1 n nodebug|debug ebcdic|ascii");
            Console.Out.WriteLine(" testx100: isotest testx100 ver n nodebug");
            Console.Out.WriteLine(" test2: isotest test2 n");
            Console.Out.WriteLine(" test3: isotest test3 n");
            Console.Out.WriteLine(" test4: isotest test4 n");
            Console.Out.WriteLine(" test5: isotest test5 n");
            Console.Out.WriteLine(" client: isotest client n port nodebug");
            Console.Out.WriteLine(" server: isotest server port");
            Console.Out.WriteLine(" tlvlvt: isotest tlvlvt n");
            Console.Out.WriteLine(" license: isotest license licensefileloc");
            Console.Out.WriteLine(" test0800: isotest test0800 n");
            Console.Out.WriteLine(" testlvarx: isotest testlvarx n");
            Console.Out.WriteLine(" testbitmap: isotest testbitmap n");
            Console.Out.WriteLine(" enternetsrv: isotest enternetsrv port");
            Console.Out.WriteLine(" enternetcli: isotest enternetcli n port host");
            Console.Out.WriteLine(" testhcom: isotest testhcom n");
        }
    }
  
    /// <summary>
    /// Round-trips a fixed plain-format message that is preceded by a custom header. The header
    /// bytes are split off before parsing, then put back in front of the re-formatted body, then
    /// split off again for a second parse whose fields are listed. It repeats n times (args[1],
    /// default 10) and reports the total time.
    /// </summary>
    public static void test2(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));
        iso8583.setDebuglevel(3);
        conf.setBitmapFormat(true);

        // Only the byte length of this header pattern is used. It sets how many leading bytes of
        // each sample message are treated as header rather than ISO data.
        byte[] oamsgb=lib.getBytes("ISO015000060");
        int hlen=oamsgb.Length;
        // Widens fields 41 and 52 to a maximum of 16 and gives field 52 custom type 1. These calls
        // run before any parse, so the first cycle already uses them.
        conf.setCustomMaxLength(ISOBits.F41_TERMINAL_ID, 0, 16);
        conf.setCustomMaxLength(ISOBits.F52_PIN_DATA, 0, 16);
        conf.setCustomType(ISOBits.F52_PIN_DATA, 0, 1);
        
        // A missing or non-numeric count falls back to 10 cycles.
        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }
        // ToFileTime returns 100-nanosecond ticks, so the difference divided by 10000 gives
        // milliseconds. A run of 25,000,000 ticks prints 2500 ms.
        long t1=DateTime.Now.ToFileTime();

        for(int test2x=0;test2x<aa;test2x++)
        {
            // The sample is rebuilt each cycle. Its first hlen bytes are the header and the rest
            // is the plain-format message.
            byte[] msgb =lib.getBytes("ISO0150000600200B238800128E19018000000001000001000200000000000124005091317280009960917280509050809984000236371111222233334444=0008101000000000000000105242000000000000433GD   000000000000000MASTERCARD      TEST AST. LOUIS    MO US044NOTUSED                                     8402AEAF33D1F8D93B3012FCTOFCTN+000013FCM PHOE2000P11000000000000010");
            Message message =null;
            // Sized to hlen so that ReadBytes below takes exactly the header and leaves the stream
            // at the first byte of ISO data.
            byte[] msgb2 =new byte[hlen];
            try
            {
                Console.Out.WriteLine("Message to parse: '"+lib.toString(msgb) +"'");
                BinaryReader br=new BinaryReader(new MemoryStream(msgb));
                msgb2 = br.ReadBytes(msgb2.Length);
                // parsePlain reads from the reader's underlying stream, which has already moved
                // past the header, so the parser never sees the header bytes.
                message = iso8583.parsePlain(br.BaseStream);
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }

            // msgb3 stays null if formatting fails, so the second parse then fails on the null
            // buffer and reports its own error.
            byte[] msgb3=null;            
            try
            {
                // Rebuilds the wire image in the order it was read: the saved header first, then
                // the freshly formatted body.
                BinaryString bs=new BinaryString();
                bs.append(msgb2);
                bs.append(iso8583.formatPlain(message));
                msgb3=bs.getData();
                Console.Out.WriteLine("The cust header and formatted message ='");
                Console.Out.Write(lib.toString(msgb3));
                Console.Out.WriteLine("'");
                Console.Out.WriteLine();
            }
            catch(Exception e)
            {
                // Formatting errors are printed but do not stop the loop; the next cycle starts
                // from the sample again.
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.WriteLine(e.StackTrace);
            }

            try
            {                
                BinaryReader br=new BinaryReader(new MemoryStream(msgb3));
                // Skips the header exactly as in the first parse, so the second parse sees only
                // ISO data. Matching field lists show that format and parse agree.
                msgb2 = br.ReadBytes(msgb2.Length);
                Message m3=new Message(iso8583.parsePlain(br.BaseStream));                
                // Starts at -3 so that any fields stored under negative indices are listed as well
                // as fields 0 to 127. An absent field comes back null and is skipped.
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m3.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.WriteLine(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        // Starting the expression with "" makes the count and the millisecond figure concatenate
        // as text.
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

    /// <summary>
    /// Builds an 0100 message field by field, formats it with formatLLPlain, parses it back with
    /// parseLLPlain and optionally lists the fields. The arguments are count, debug or nodebug, and
    /// ebcdic or ascii. Only the STAN changes between cycles.
    /// </summary>
    public static void test1(String[] args)
    {        
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        // Level 5 is the highest debug level used in these tests. The nodebug option below drops
        // it to 0.
        iso8583.setDebuglevel(5);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        bool debug=true;
        int aa=10;
        try
        {
            // Any failure reading or parsing args[1], including its absence, is caught and leaves
            // 10 cycles.
            aa = args!=null?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        
        bool isebcdic=false;
        // Only the exact word "ebcdic" in args[3] turns EBCDIC on. Any other value, or a shorter
        // array, keeps the default false.
        isebcdic = (args!=null && args.Length > 3 && "ebcdic".Equals(args[3]))?true:false;

        // Set before any field is built from conf.
        conf.setEbcdic(isebcdic);

        try
        {
            // Turning debug off also clears the codec's output writer and silences the per-cycle
            // prints, so a nodebug run mostly measures format and parse time. A failure reading
            // args[2] is swallowed, and debug then stays on.
            if(args != null && args.Length > 1 && "nodebug".Equals(args[2]))
            {
                iso8583.setDebuglevel(0);
                iso8583.setOutput(null);
                debug=false;
            }
        }
        catch(Exception e)
        {
        }

        // The clock starts after setup, so only the build, format and parse cycles are timed.
        long t1=DateTime.Now.ToFileTime();
        for(int test1x=0;test1x<aa;test1x++)
        {
            // A new message each cycle, so no field carries over between iterations.
            Message m1=new Message();

            // The fields put under the header identifiers and the MTI get no setBit call. Every
            // data field below is paired with a setBit on the bitmap that covers its number.
            ISOField f1 = new ISOField(ISOBits.FH_IDENT, "ML", conf);
            m1.putISOField(f1);
            ISOField f2 = new ISOField(ISOBits.FH_DCP, "1234", conf);
            m1.putISOField(f2);
            ISOField f3 = new ISOField(ISOBits.F_MTI, "0100", conf);
            m1.putISOField(f3);        
            // f4 is the primary bitmap. Setting bit F1_BITMAP1 in it announces the secondary
            // bitmap f5, which is where field 127 is flagged.
            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
            m1.putISOField(f4);
            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true); 
            m1.putISOField(f5);

            ISOField f7 = new ISOField(ISOBits.F3_PROC_CODE, "033000", conf);
            f4.setBit(ISOBits.F3_PROC_CODE, true);
            m1.putISOField(f7);        
            ISOField f8 = new ISOField(ISOBits.F4_AMOUNT_TR, "250", conf);
            f4.setBit(ISOBits.F4_AMOUNT_TR, true);
            m1.putISOField(f8);        

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m1.putISOField(f9);        
            // The STAN is the cycle index as a plain string, so the values run "0", "1", "2"
            // without zero padding.
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + test1x, conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m1.putISOField(f10);        
            ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME_LTR, "213059", conf);
            f4.setBit(ISOBits.F12_DATE_TIME_LTR, true);
            m1.putISOField(f11);        
            ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, "0529", conf);
            f4.setBit(ISOBits.F13_DATE_EFF, true);
            m1.putISOField(f12);        
            ISOField f15 = new ISOField(ISOBits.F17_DATE_CAPTURE, "0530", conf);
            f4.setBit(ISOBits.F17_DATE_CAPTURE, true);
            m1.putISOField(f15);        
            ISOField f18 = new ISOField(ISOBits.F35_TRACK2, "4443330000000012=0412000123000", conf);
            f4.setBit(ISOBits.F35_TRACK2, true);
            m1.putISOField(f18);        
            ISOField f19 = new ISOField(ISOBits.F44_ADD_RESPDATA, "0", conf);
            f4.setBit(ISOBits.F44_ADD_RESPDATA, true);
            m1.putISOField(f19);        
            ISOField f20 = new ISOField(ISOBits.F48_ADD_DATA_PRIVATE, "900123456789012          010529213059FO00000000", conf);
            f4.setBit(ISOBits.F48_ADD_DATA_PRIVATE, true);
            m1.putISOField(f20);        
            ISOField f21 = new ISOField(ISOBits.F60, "1311030", conf);
            f4.setBit(ISOBits.F60, true);
            m1.putISOField(f21);        
            ISOField f22 = new ISOField(ISOBits.F63, "C", conf);
            f4.setBit(ISOBits.F63, true);
            m1.putISOField(f22);
            ISOField f23 = new ISOField(ISOBits.F127, "    MerSpec", conf);
            // Field 127 lies beyond 64, so its bit goes in the secondary bitmap f5 rather than f4.
            f5.setBit(ISOBits.F127, true);
            m1.putISOField(f23);

                       
            byte[] ma=null;
                    
            try
            {
                // formatLLPlain is paired with parseLLPlain below. If formatting throws, ma stays
                // null, and the parse step then fails and reports its own error.
                ma=iso8583.formatLLPlain(m1);
                // Printing is gated by debug, so nodebug runs skip the string conversion as well.
                if(debug)
                {
                    Console.Out.Write("The formatted message='");
                    Console.Out.Write(lib.toString(ma));
                    Console.Out.Write("'");
                    Console.Out.WriteLine();
                }
            }
            catch(Exception e)
            {
                Console.Out.Write("There was error formatting message ");
                Console.Out.Write(e.StackTrace);            
            }            
            
            try
            {
                // The parsed result is wrapped in a new Message before its fields are read.
                Message m2 = new Message(iso8583.parseLLPlain(new MemoryStream(ma)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField(i2);
                    // Fields are still fetched when debug is off; only the printing is skipped.
                    if(f!=null && debug)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }
  
    /// <summary>
    /// Same round trip as test1, but always verbose: the codec runs at debug level 3 and there is
    /// no EBCDIC option. Only the cycle count is read from the arguments, and only when at least
    /// two are given.
    /// </summary>
    public static void test3(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setDebuglevel(3);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }
        // As in the other tests, timing covers just the loop.
        long t1=DateTime.Now.ToFileTime();
        for(int test3x=0;test3x<aa;test3x++)
        {
            Message m1=new Message();

            ISOField f1 = new ISOField(ISOBits.FH_IDENT, "ML", conf);
            m1.putISOField(f1);
            ISOField f2 = new ISOField(ISOBits.FH_DCP, "1234", conf);
            m1.putISOField(f2);
            ISOField f3 = new ISOField(ISOBits.F_MTI, "0100", conf);
            m1.putISOField(f3);        
            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
            m1.putISOField(f4);
            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true); 
            m1.putISOField(f5);

            ISOField f7 = new ISOField(ISOBits.F3_PROC_CODE, "033000", conf);
            f4.setBit(ISOBits.F3_PROC_CODE, true);
            m1.putISOField(f7);        
            ISOField f8 = new ISOField(ISOBits.F4_AMOUNT_TR, "250", conf);
            f4.setBit(ISOBits.F4_AMOUNT_TR, true);
            m1.putISOField(f8);        

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m1.putISOField(f9);        
            // The cycle index is used as the STAN, unpadded, as in test1.
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + test3x, conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m1.putISOField(f10);        
            ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME_LTR, "213059", conf);
            f4.setBit(ISOBits.F12_DATE_TIME_LTR, true);
            m1.putISOField(f11);        
            ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, "0529", conf);
            f4.setBit(ISOBits.F13_DATE_EFF, true);
            m1.putISOField(f12);        
            ISOField f15 = new ISOField(ISOBits.F17_DATE_CAPTURE, "0530", conf);
            f4.setBit(ISOBits.F17_DATE_CAPTURE, true);
            m1.putISOField(f15);        
            ISOField f18 = new ISOField(ISOBits.F35_TRACK2, "4443330000000012=0412000123000", conf);
            f4.setBit(ISOBits.F35_TRACK2, true);
            m1.putISOField(f18);        
            ISOField f19 = new ISOField(ISOBits.F44_ADD_RESPDATA, "0", conf);
            f4.setBit(ISOBits.F44_ADD_RESPDATA, true);
            m1.putISOField(f19);        
            ISOField f20 = new ISOField(ISOBits.F48_ADD_DATA_PRIVATE, "900123456789012          010529213059FO00000000", conf);
            f4.setBit(ISOBits.F48_ADD_DATA_PRIVATE, true);
            m1.putISOField(f20);        
            ISOField f21 = new ISOField(ISOBits.F60, "1311030", conf);
            f4.setBit(ISOBits.F60, true);
            m1.putISOField(f21);        
            ISOField f22 = new ISOField(ISOBits.F63, "C", conf);
            f4.setBit(ISOBits.F63, true);
            m1.putISOField(f22);
            ISOField f23 = new ISOField(ISOBits.F127, "    MerSpec", conf);
            f5.setBit(ISOBits.F127, true);
            m1.putISOField(f23);

                       
            byte[] ma=null;
                    
            try
            {
                // The formatted bytes are printed every cycle, so large counts mostly time console
                // writes.
                ma=iso8583.formatLLPlain(m1);
                Console.Out.Write("The formatted message='");
                Console.Out.Write(lib.toString(ma));
                Console.Out.Write("'");
                Console.Out.WriteLine();
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.Write(e.StackTrace);            
            }            
            
            try
            {
                Message m2 = new Message(iso8583.parseLLPlain(new MemoryStream(ma)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField(i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }
  
    /// <summary>
    /// Parses a fixed hex-encoded packed message that is preceded by a two-byte length and a
    /// header, re-formats it packed, and parses the result again so the two field lists can be
    /// compared. The Config gets custom types and maximum lengths for the header and for fields 22,
    /// 48, 59 and 60 before the codec is built.
    /// </summary>
    public static void test4(String[] args)
    {
        Config conf=new Config();
        conf.setBitmapFormat(true);
        // Each custom type and maximum-length call passes the field number, 0 as the middle
        // argument, and the value.
        conf.setCustomType(ISOBits.FH_IDENT, 0, 1);
        conf.setCustomMaxLength(ISOBits.FH_IDENT, 0, 44);

        // Field 22 gets type 0 with a maximum of 4, fields 48 and 59 get type 7 with a maximum of
        // 99, and field 60 gets type 2 with a maximum of 10.
        conf.setCustomType(22, 0, 0);
        conf.setCustomMaxLength(22, 0, 4);
        conf.setCustomType(48, 0, 7);
        conf.setCustomMaxLength(48, 0, 99);
        conf.setCustomType(59, 0, 7);
        conf.setCustomMaxLength(59, 0, 99);
        conf.setCustomType(60, 0, 2);
        conf.setCustomMaxLength(60, 0, 10);
        // Enables the binary-packed length option on this conf, which the codec created below is
        // given.
        conf.setBinpackedlength(true);
        // Writes the resulting settings to the console before the codec is created.
        conf.printConfig(Console.Out);

        ISO8583II iso8583=new ISO8583II(conf);

        // Reads the header's type and length back from conf to show the custom settings took
        // effect.
        Console.Out.WriteLine("FH_IDENT type="+conf.getType(ISOBits.FH_IDENT)+" length="+conf.getMaxLength(ISOBits.FH_IDENT));
        iso8583.setDebuglevel(4);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        String oamsg="00A516010200A5000000000000000000000000000000000001007224648108E18030101123030002806364229000000000007500083016470037222300005912084003200006514503F4F2F4F3F7F0F7F8F2F3F2F8F5F1F8F3F7F0F7F8F9F9F9F9F9F9F9F9F9F9F9F9F9F9F9D9C9E3C540C1C9C440C3D6D9D7D6D9C1E3C9D6D54040404040C8C1D9D9C9E2C2E4D9C7404040E4E2035CF0F308400AF5F3F0F0F0F1F7F0F2F50102FD";
        byte[] msgb2 =null;

        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        long t1=DateTime.Now.ToFileTime();

        for(int testx=0;testx<aa;testx++)
        {
            // The stream is recreated from the hex each cycle, so reading always starts at offset
            // zero.
            MemoryStream bis = new MemoryStream(Hex.fromString(oamsg));
            BinaryReader br=new BinaryReader(bis);
            // The first two bytes are a length read with lib.parseShort. It gives how many bytes
            // of ISO data follow the 22-byte header.
            byte[] tmp=br.ReadBytes(2);
            int len=lib.parseShort(tmp);
            System.Console.Out.WriteLine("Parsed length ="+len);
            // Takes a fixed 22-byte header and prints it as characters; it is not parsed.
            tmp=br.ReadBytes(22);
            System.Console.Out.WriteLine("Header='"+new string(lib.getChars(tmp))+"'");
            // Takes len bytes as the message. If the buffer is shorter, ReadBytes returns fewer
            // bytes and the parser works on what is there.
            msgb2 =br.ReadBytes(len);
            System.Console.Out.WriteLine("Data to parse='"+new string(lib.getChars(msgb2))+"'");

            try
            {
                System.Console.Out.WriteLine("Test first parsing..");
                // parsePacked and formatPacked are paired, so the second parse reads bytes
                // produced by this codec's own formatter.
                Message m1 = new Message(iso8583.parsePacked(new MemoryStream(msgb2)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m1.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }

                System.Console.Out.WriteLine("Test first formatting..");
                byte[] mfm=iso8583.formatPacked(m1);
                // Shows the re-formatted bytes in hex for a byte-level comparison with the input.
                System.Console.Out.WriteLine("Formatting result in hex="+Hex.toString(mfm));
                System.Console.Out.WriteLine("Parsing back brom formatted data (bin)");

                // Parses the freshly formatted bytes. If formatPacked and parsePacked agree, this
                // list matches the first one.
                Message m2 = new Message(iso8583.parsePacked(new MemoryStream(mfm)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

    /// <summary>
    /// Tests a message whose field 127 itself holds an ISO-style message: conf describes the outer
    /// message and conf0 the inner one. Each cycle parses the fixed sample and decodes field 127
    /// with the inner codec. It then builds a new inner message, packs it into field 127, formats
    /// the outer message, parses it back and decodes 127 again.
    /// </summary>
    public  static void test5(String[] args)
    {
        Config conf=new Config();        
        // Custom types and lengths for the outer fields. Field 127 gets type 14 with a maximum of
        // 999999, so a whole inner message fits.
        conf.setCustomType(15, 0, 0);
        conf.setCustomMaxLength(15, 0, 4);

        conf.setCustomType(22, 0, 0);
        conf.setCustomMaxLength(22, 0, 3);

        conf.setCustomType(26, 0, 0);
        conf.setCustomMaxLength(26, 0, 2);

        // Fields 28 to 31 share type 1 with a maximum of 9, and fields 82 to 84 below share type 0
        // with a maximum of 12.
        conf.setCustomType(28, 0, 1);
        conf.setCustomMaxLength(28, 0, 9);

        conf.setCustomType(29, 0, 1);
        conf.setCustomMaxLength(29, 0, 9);

        conf.setCustomType(30, 0, 1);
        conf.setCustomMaxLength(30, 0, 9);

        conf.setCustomType(31, 0, 1);
        conf.setCustomMaxLength(31, 0, 9);

        conf.setCustomType(44, 0, 3);
        conf.setCustomMaxLength(44, 0, 25);

        conf.setCustomType(53, 0, 6);
        conf.setCustomMaxLength(53, 0, 48);

        conf.setCustomType(56, 0, 4);
        conf.setCustomMaxLength(56, 0, 4);

        conf.setCustomType(57, 0, 4);
        conf.setCustomMaxLength(57, 0, 3);

        conf.setCustomType(58, 0, 4);
        conf.setCustomMaxLength(58, 0, 11);

        conf.setCustomType(59, 0, 5);
        conf.setCustomMaxLength(59, 0, 255);

        conf.setCustomType(66, 0, 0);
        conf.setCustomMaxLength(66, 0, 1);

        conf.setCustomType(82, 0, 0);
        conf.setCustomMaxLength(82, 0, 12);

        conf.setCustomType(83, 0, 0);
        conf.setCustomMaxLength(83, 0, 12);

        conf.setCustomType(84, 0, 0);
        conf.setCustomMaxLength(84, 0, 12);

        conf.setCustomType(123, 0, 5);
        conf.setCustomMaxLength(123, 0, 15);

        conf.setCustomType(127, 0, 14);
        conf.setCustomMaxLength(127, 0, 999999);
        
        // Prints the outer configuration only; conf0 is never printed.
        conf.printConfig(Console.Out);

        ISO8583II iso8583=new ISO8583II(conf);        
        iso8583.setDebuglevel(5);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));


        // Second Config for the contents of field 127. Subfields 2 to 9 and 22 get their own types
        // and lengths, set apart from the outer conf.
        Config conf0=new Config();
        conf0.setCustomType(2, 0, 3);
        conf0.setCustomMaxLength(2, 0, 32);
        conf0.setCustomType(3, 0, 1);
        conf0.setCustomMaxLength(3, 0, 48);
        conf0.setCustomType(4, 0, 1);
        conf0.setCustomMaxLength(4, 0, 22);
        conf0.setCustomType(5, 0, 1);
        conf0.setCustomMaxLength(5, 0, 73);
        conf0.setCustomType(6, 0, 1);
        conf0.setCustomMaxLength(6, 0, 2);
        conf0.setCustomType(7, 0, 3);
        conf0.setCustomMaxLength(7, 0, 70);
        conf0.setCustomType(8, 0, 5);
        conf0.setCustomMaxLength(8, 0, 999);
        conf0.setCustomType(9, 0, 5);
        conf0.setCustomMaxLength(9, 0, 999);

        // Subfield 22 allows up to 99999, enough for the long text put into it below.
        conf0.setCustomType(22, 0, 13);
        conf0.setCustomMaxLength(22, 0, 99999);

        // Second codec for the contents of field 127. It is used both to parse subfields and to
        // format the replacement.
        ISO8583II iso85830=new ISO8583II(conf0);        
        iso85830.setDebuglevel(5);
        iso85830.setOutput(new BinaryWriter(Console.OpenStandardOutput()));        
        
        // Hex form of the outer plain message. Hex.fromString turns it into the bytes parsed each
        // cycle.
        string testformat="30323030F23E049408E08000000000000000002231363131323334343030303030303032353430303030303030303030303030313532353230323234313631323130303030303734313631323130303232343033303530323131393031303043303030303030303043303030303030303030303030303030303030353541544D3030303031434152444143434550544F5230303154455354204C4F434154494F4E202020202020202020205445535420202020202020202030304742383430303135323131323031323133313434303032303030323535400004000000000031303030303030303030353530303233303231314D65726368616E64697365333231323C3F786D6C2076657273696F6E3D22312E302220656E636F64696E673D225554462D38223F3E20203C507265706169644D65726368616E646973653E3C526571756573743E3C50726F64756374204E6574776F726B49443D227465737431222050726F6475637449443D2274657374322220547970653D22746573743322205573657249443D223132333435363738393022202F3E3C54656E64657220416D6F756E743D2230303030303030313532353222202F3E3C2F526571756573743E3C2F507265706169644D65726368616E646973653E";
        byte[] msgb =Hex.fromString(testformat);

        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        long t1=DateTime.Now.ToFileTime();

        for(int test5x=0;test5x<aa;test5x++)
        {
            
            MemoryStream bis = new MemoryStream(msgb);
            BinaryReader br=new BinaryReader(bis);

            // Declared outside the try so that the formatting phase can reuse the parsed message
            // and its bitmap.
            Message m1 = null;

            try
            {
                Console.Out.WriteLine("Test first parsing..");
                m1 = new Message(iso8583.parsePlain(new MemoryStream(msgb)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m1.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                    // The raw bytes of field 127 are prefixed with "0100" so that iso85830
                    // receives an MTI followed by the field's bitmap and subfields.
                    if(i2==127 && f != null)
                    {
                        BinaryString x= new BinaryString();
                        x.append(lib.toBytes("0100"));
                        x.append(f.getBinaryValue());
                        // Parses from a fresh stream over the assembled bytes. Subfields are
                        // listed only from 0 to 63.
                        Message m3=iso85830.parsePlain(new MemoryStream(x.getData()));
                        for(int i3=0;i3<64;i3++)
                        {
                            ISOField f3=(ISOField)m3.getISOField((int)i3);
                            if(f3!=null)
                                Console.Out.WriteLine("F127:Found subfield "+i3+"='"+f3.getStringValue()+"'");
                        }
                    }
                }

                Console.Out.WriteLine("Test first formatting..");

                // The replacement inner message carries an MTI, a primary bitmap and subfields 2
                // and 22, each flagged in a2.
                Message m2=new Message();
                // This ISOField overload takes an extra argument before the Config, passed as 0
                // here.
                ISOField a1=new ISOField(ISOBits.F_MTI, "0100", 0, conf0);
                m2.putISOField(a1);
                Bitmap a2=new Bitmap(ISOBits.F0_BITMAP0, conf0);
                m2.putISOField(a2);
                ISOField a3=new ISOField(2, "0000000055", 0, conf0);
                a2.setBit(2, true);
                m2.putISOField(a3);
                // Plain text with escaped quotes; it has to fit subfield 22's maximum of 99999.
                ISOField a4=new ISOField(22, "MY STUFF: what so ever 211Merchandise3212<?xml version=\"1.0\" encoding=\"UTF-8\"?>  <P", 0, conf0);
                a2.setBit(22, true);
                m2.putISOField(a4);

                // Formats the inner message; its leading four bytes are where the MTI "0100" was
                // written.
                byte[] f127 = iso85830.formatPlain(m2);

                // substring(4) drops those four bytes, mirroring the "0100" prepended when
                // decoding, so field 127 holds only the bitmap and subfields. If formatPlain
                // yields 120 bytes, a5 holds the last 116.
                byte[] a5=new BinaryString(f127).substring(4).getData();                
                // The outer field is built from raw bytes rather than a string, and uses the outer
                // conf, where field 127 has type 14.
                ISOField a6=new ISOField(127,a5, 0, conf);
                // The entry at index 1 of the parsed message is taken as the bitmap that covers
                // field 127. Its bit is set after the new field is put.
                Bitmap bb = (Bitmap)m1.getISOField(1);
                m1.putISOField(a6);
                bb.setBit(127, true);

                // The modified outer message is formatted and parsed again. The loop below repeats
                // the field 127 decoding on the result so both inner messages can be compared.
                byte[] mfm=iso8583.formatPlain(m1);
                Console.Out.WriteLine("Formatting result in hex="+Hex.toString(mfm));
                Console.Out.WriteLine("Parsing back brom formatted data (bin)");

                Message m4 = new Message(iso8583.parsePlain(new MemoryStream(mfm)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m4.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");                    
                    if(i2==127 && f != null)
                    {
                        BinaryString x= new BinaryString();
                        x.append(lib.toBytes("0100"));
                        x.append(f.getBinaryValue());
                        Message m3=iso85830.parsePlain(new MemoryStream(x.getData()));
                        for(int i3=0;i3<64;i3++)
                        {
                            ISOField f3=(ISOField)m3.getISOField((int)i3);
                            if(f3!=null)
                                Console.Out.WriteLine("F127:Found subfield "+i3+"='"+f3.getStringValue()+"'");
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

    public static void client(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setDebuglevel(3);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        bool debug=true;
        int aa=10;
        int port=9000;

        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            // A count that does not parse falls back to a single cycle, while an absent count
            // gives 10.
            aa=1;
        }

        try
        {
            // The port comes from args[2], with 9000 used when it is absent or does not parse.
            port = (args != null && args.Length > 2)?lib.toInt(args[2]):9000;
        }
        catch(Exception e)
        {
            port=9000;
        }

        try
        {
            if(args != null && args.Length > 3 && "nodebug".Equals(args[3]))
            {
                iso8583.setDebuglevel(0);
                iso8583.setOutput(null);
                debug=false;
            }
        }
        catch(Exception e)
        {
        }

        long t1=DateTime.Now.ToFileTime();
        
        // Each cycle builds a fresh message and opens a fresh connection.
        for(int test1x=0;test1x<aa;test1x++)
        {
            Message m1=new Message();

            ISOField f1 = new ISOField(ISOBits.FH_IDENT, "ML", conf);
            m1.putISOField(f1);
            ISOField f2 = new ISOField(ISOBits.FH_DCP, "1234", conf);
            m1.putISOField(f2);
            ISOField f3 = new ISOField(ISOBits.F_MTI, "0100", conf);
            m1.putISOField(f3);        
            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
            m1.putISOField(f4);
            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true); 
            m1.putISOField(f5);

            // Adds field 2, which build0110 and build1110 copy back into the response.
            ISOField f6 = new ISOField(ISOBits.F2_PAN, "4443330000000012", conf);
            f4.setBit(ISOBits.F2_PAN, true);
            m1.putISOField(f6);
            
            ISOField f7 = new ISOField(ISOBits.F3_PROC_CODE, "033000", conf);
            f4.setBit(ISOBits.F3_PROC_CODE, true);               
            m1.putISOField(f7);        
            ISOField f8 = new ISOField(ISOBits.F4_AMOUNT_TR, "250", conf);
            f4.setBit(ISOBits.F4_AMOUNT_TR, true);
            m1.putISOField(f8);        

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m1.putISOField(f9);        
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + test1x, conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m1.putISOField(f10);        
            ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME_LTR, "213059", conf);
            f4.setBit(ISOBits.F12_DATE_TIME_LTR, true);
            m1.putISOField(f11);        
            ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, "0529", conf);
            f4.setBit(ISOBits.F13_DATE_EFF, true);
            m1.putISOField(f12);        
            ISOField f15 = new ISOField(ISOBits.F17_DATE_CAPTURE, "0530", conf);
            f4.setBit(ISOBits.F17_DATE_CAPTURE, true);
            m1.putISOField(f15);        
            // Field 32 is also echoed by the server's build helpers.
            ISOField f16 = new ISOField(ISOBits.F32_AQID, "23300123", conf);
            f4.setBit(ISOBits.F32_AQID, true);
            m1.putISOField(f16);            
            ISOField f18 = new ISOField(ISOBits.F35_TRACK2, "4443330000000012=0412000123000", conf);
            f4.setBit(ISOBits.F35_TRACK2, true);
            m1.putISOField(f18);        
            ISOField f19 = new ISOField(ISOBits.F44_ADD_RESPDATA, "0", conf);
            f4.setBit(ISOBits.F44_ADD_RESPDATA, true);
            m1.putISOField(f19);        
            ISOField f20 = new ISOField(ISOBits.F48_ADD_DATA_PRIVATE, "900123456789012          010529213059FO00000000", conf);
            f4.setBit(ISOBits.F48_ADD_DATA_PRIVATE, true);
            m1.putISOField(f20);        
            ISOField f21 = new ISOField(ISOBits.F60, "1311030", conf);
            f4.setBit(ISOBits.F60, true);
            m1.putISOField(f21);        
            ISOField f22 = new ISOField(ISOBits.F63, "C", conf);
            f4.setBit(ISOBits.F63, true);
            m1.putISOField(f22);
            ISOField f23 = new ISOField(ISOBits.F127, "    MerSpec", conf);
            f5.setBit(ISOBits.F127, true);
            m1.putISOField(f23);

            
            // now the client stuff
            byte[] ma=null;
            // Declared per cycle, so finally only closes this cycle's resources.
            Socket soc = null;
            Stream ins =null;
            Stream ous =null;
            ma=null;

            try
            {
                // Formatting happens before connecting, so a format error skips the connection.
                // ins then stays null and the following parse reports an error.
                ma=iso8583.formatLLLLPlain(m1);
                if(debug)
                {
                    Console.Out.Write("The formatted message='");
                    Console.Out.Write(lib.toString(ma));
                    Console.Out.WriteLine("'");
                    Console.Out.WriteLine();
                }

                // Connects to loopback only; this routine has no host option.
                soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                soc.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"),port));
                // Two NetworkStream objects over one socket, one for reading and one for writing.
                // Both are closed in finally before the socket.
                ins = new NetworkStream(soc);
                ous = new NetworkStream(soc);
                // The whole framed message is written in one call and flushed before the read
                // starts.
                ous.Write(ma,0,ma.Length);
                ous.Flush();
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.WriteLine(e.StackTrace);
            }

            try
            {
                // Blocks until the server's response has been read from the connection.
                Message m2 = new Message(iso8583.parseLLLLPlain(ins));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField((int)i2);
                    if(f!=null && debug)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.WriteLine(e.StackTrace);
            }
            finally
            {
                // Cleanup runs every cycle and closes the writer, reader and socket in that order.
                // Each close swallows its own failure, so the others still run.
                if(ous != null)
                {
                    try{ous.Close();ous=null;}catch(Exception exc){}
                }
                if(ins != null)
                {
                    try{ins.Close();ins=null;}catch(Exception exc){}
                }
                if(soc != null)
                {
                    try{soc.Close();soc=null;}catch(Exception exc){}
                }
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

    /// <summary>
    /// Single-threaded test server on 127.0.0.1. It accepts a connection, reads one request with
    /// parseLLLLPlain, answers 1100, 1420, 0100 or 0400 with the matching build helper's response,
    /// then closes the connection. The arguments are port and an optional action code stored in
    /// actcode.
    /// </summary>
    public static void server(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        // Debug level 2 keeps some codec output while serving.
        iso8583.setDebuglevel(2);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        int port=9000;
        try
        {
            port = (args != null && args.Length > 1)?lib.toInt(args[1]):9000;
        }
        catch(Exception e)
        {
            port=9000;
        }

        try
        {
            // The action code comes from args[2] and sets field 39 in every response the build
            // helpers create.
            actcode = (args != null && args.Length > 2)?lib.toInt(args[2]):0;
        }
        catch(Exception e)
        {
            actcode =0;
        }

        // If the listener cannot start, the error is printed and the routine returns without
        // serving.
        TcpListener tcpl = null;
        try
        {
            IPAddress lip = IPAddress.Parse("127.0.0.1");
            tcpl = new TcpListener(lip,port);
            tcpl.Start();
            Console.Out.WriteLine("Server socket at "+port+" ok");
        }
        catch(Exception e)
        {
            Console.Out.WriteLine("There was error creating server socket "+e);
            Console.Out.WriteLine(e.StackTrace);
            return;
        }

        // The loop has no exit. An error while handling one client is printed, and the server goes
        // on to the next.
        while(true)
        {
            Stream ins =null;Socket s =null;
            Stream ous =null;
            try
            {
                // Blocks for the next client. Connections are handled one at a time, so a slow
                // client holds up the rest.
                s=tcpl.AcceptSocket();
                ins = new NetworkStream(s);
                ous = new NetworkStream(s);
                // nnn is bumped before the request is parsed, so the reference number in a
                // response is this connection's ordinal.
                nnn++;
                Console.Out.WriteLine("New client accepted "+nnn);
                Message req=null;
                // One request per connection; after the reply, finally closes everything.
                req=iso8583.parseLLLLPlain(ins);

                // resp starts empty and the build helper fills it in place.
                Message resp=new Message();

                // The MTI is compared as an exact string. A request with any other MTI gets no
                // reply and the connection is just closed. The four checks are separate ifs, but
                // at most one can match.
                if("1100".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    build1110(req, resp, conf);

                    Console.Out.WriteLine("Sending response "+nnn);
                    // The response uses formatLLLLPlain, matching the client's parseLLLLPlain.
                    byte[] ma=iso8583.formatLLLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }

                if("1420".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    build1430(req, resp, conf);

                    Console.Out.WriteLine("Sending response "+nnn);
                    byte[] ma=iso8583.formatLLLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }

                if("0100".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    build0110(req, resp, conf);

                    Console.Out.WriteLine("Sending response "+nnn);
                    byte[] ma=iso8583.formatLLLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }

                if("0400".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    build0410(req, resp, conf);

                    Console.Out.WriteLine("Sending response "+nnn);
                    byte[] ma=iso8583.formatLLLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error processing the client request "+e);
                Console.Out.WriteLine(e.StackTrace);
            }
            finally
            {
                // Closed in reader, writer, socket order. Each close swallows its own failure so
                // the rest still run.
                if(ins != null)
                {
                    try{ins.Close();ins=null;}catch(Exception e){}
                }
                if(ous != null)
                {
                    try{ous.Close();ous=null;}catch(Exception e){}
                }
                if(s != null)
                {
                    try{s.Close();s=null;}catch(Exception e){}
                }
            }
        }
        
    }

    /// <summary>
    /// Fills message as a 1110 response to request. It copies fields 2, 3, 4, 11, 12 and 32 from
    /// the request, adds a six-digit reference in 38 and the action code in 39, and copies 41, 42
    /// and 49 only when the request has them. The caller passes in an empty message, which is
    /// filled in place.
    /// </summary>
    private static void build1110(Message request, Message message, Config conf)
    {
        ISOField mti=new ISOField(ISOBits.F_MTI, "1110", conf);
        message.putISOField(mti);

        Bitmap b1=new Bitmap(ISOBits.F0_BITMAP0, conf);
        message.putISOField(b1);
        Bitmap b2=new Bitmap(ISOBits.F1_BITMAP1, conf);
        // Bit F1_BITMAP1 in b1 announces the secondary bitmap b2, though no field here is flagged
        // in b2.
        b1.setBit(ISOBits.F1_BITMAP1, true); 
        message.putISOField(b2);
       
        // The request's field object is passed straight to putISOField, with its bit set in b1.
        ISOField f2=(ISOField)request.getISOField(ISOBits.F2_PAN);
        b1.setBit(ISOBits.F2_PAN, true);
        message.putISOField(f2);

        ISOField f3=(ISOField)request.getISOField(ISOBits.F3_PROC_CODE);
        b1.setBit(ISOBits.F3_PROC_CODE, true);            
        message.putISOField(f3);

        ISOField f4=(ISOField)request.getISOField(ISOBits.F4_AMOUNT_TR);
        b1.setBit(ISOBits.F4_AMOUNT_TR, true);
        message.putISOField(f4);

        ISOField f11=(ISOField)request.getISOField(ISOBits.F11_STAN);
        b1.setBit(ISOBits.F11_STAN, true);
        message.putISOField(f11);

        ISOField f12=(ISOField)request.getISOField(ISOBits.F12_DATE_TIME);
        b1.setBit(ISOBits.F12_DATE_TIME, true);
        message.putISOField(f12);

        ISOField f32=(ISOField)request.getISOField(32);
        b1.setBit(32, true);
        message.putISOField(f32);

        // Zero-pads the connection count to six digits: nnn 42 becomes "000042". A count with six
        // or more digits is left as is.
        string srn = ""+nnn;
        while(srn.Length<6)
            srn="0"+srn;

        // The third ISOField argument is 1 here and 0 in build0110.
        ISOField f38=new ISOField(38,srn, 1, conf);
        b1.setBit(38, true);
        message.putISOField(f38);

        // actcode as decimal text without padding: 0 becomes "0" and 5 becomes "5".
        ISOField f39=new ISOField(39,""+actcode, 1, conf);
        b1.setBit(39, true);
        message.putISOField(f39);

        // Fields 41, 42 and 49 are optional. A null lookup means the request lacked the field, and
        // then neither the bit nor the field is added.
        ISOField f41=(ISOField)request.getISOField(41);
        if(f41 != null)
        {
            b1.setBit(41, true);
            message.putISOField(f41);
        }

        ISOField f42=(ISOField)request.getISOField(42);
        if(f42 != null)
        {
            b1.setBit(42, true);
            message.putISOField(f42);
        }

        ISOField f49=(ISOField)request.getISOField(49);
        if(f49 != null)
        {
            b1.setBit(49, true);
            message.putISOField(f49);
        }
    }    

    /// <summary>
    /// Same response shape as build1110 but with MTI 0110. It passes 0 instead of 1 as the third
    /// ISOField argument for fields 38 and 39.
    /// </summary>
    private static void build0110(Message request, Message message, Config conf)
    {
        ISOField mti=new ISOField(ISOBits.F_MTI, "0110", conf);
        message.putISOField(mti);

        Bitmap b1=new Bitmap(ISOBits.F0_BITMAP0, conf);
        message.putISOField(b1);
        Bitmap b2=new Bitmap(ISOBits.F1_BITMAP1, conf);
        b1.setBit(ISOBits.F1_BITMAP1, true);
        message.putISOField(b2);
        
        ISOField f2=(ISOField)request.getISOField(ISOBits.F2_PAN);
        b1.setBit(ISOBits.F2_PAN, true);
        message.putISOField(f2);

        ISOField f3=(ISOField)request.getISOField(ISOBits.F3_PROC_CODE);
        b1.setBit(ISOBits.F3_PROC_CODE, true);        
        message.putISOField(f3);

        ISOField f4=(ISOField)request.getISOField(ISOBits.F4_AMOUNT_TR);
        b1.setBit(ISOBits.F4_AMOUNT_TR, true);
        message.putISOField(f4);

        ISOField f11=(ISOField)request.getISOField(ISOBits.F11_STAN);
        b1.setBit(ISOBits.F11_STAN, true);
        message.putISOField(f11);

        ISOField f12=(ISOField)request.getISOField(ISOBits.F12_DATE_TIME);
        b1.setBit(ISOBits.F12_DATE_TIME, true);
        message.putISOField(f12);

        ISOField f32=(ISOField)request.getISOField(32);
        b1.setBit(32, true);
        message.putISOField(f32);

        string srn = ""+nnn;
        while(srn.Length<6)
            srn="0"+srn;

        ISOField f38=new ISOField(38,srn, 0, conf);
        b1.setBit(38, true);
        message.putISOField(f38);

        ISOField f39=new ISOField(39,""+actcode, 0, conf);
        b1.setBit(39, true);
        message.putISOField(f39);

        ISOField f41=(ISOField)request.getISOField(41);
        if(f41 != null)
        {
            b1.setBit(41, true);
            message.putISOField(f41);
        }

        ISOField f42=(ISOField)request.getISOField(42);
        if(f42 != null)
        {
            b1.setBit(42, true);
            message.putISOField(f42);
        }

        ISOField f49=(ISOField)request.getISOField(49);
        if(f49 != null)
        {
            b1.setBit(49, true);
            message.putISOField(f49);
        }
    }
    
    /// <summary>
    /// Builds a 1430 response. It echoes fields 2, 3, 4, 11, 12 and 32 and sets 39 from the action
    /// code, with 400 used when that code is 0. It expects the request to carry 41, 42 and 49,
    /// since these are copied and flagged unconditionally. No field 38 is added.
    /// </summary>
    private static void build1430(Message request, Message message, Config conf)
    {
        ISOField mti=new ISOField(ISOBits.F_MTI, "1430", conf);
        message.putISOField(mti);

        Bitmap b1=new Bitmap(ISOBits.F0_BITMAP0, conf);
        message.putISOField(b1);
        Bitmap b2=new Bitmap(ISOBits.F1_BITMAP1, conf);
        b1.setBit(ISOBits.F1_BITMAP1, true);
        message.putISOField(b2);
       
        ISOField f2=(ISOField)request.getISOField(ISOBits.F2_PAN);
        b1.setBit(ISOBits.F2_PAN, true);
        message.putISOField(f2);

        ISOField f3=(ISOField)request.getISOField(ISOBits.F3_PROC_CODE);
        b1.setBit(ISOBits.F3_PROC_CODE, true);        
        message.putISOField(f3);

        ISOField f4=(ISOField)request.getISOField(ISOBits.F4_AMOUNT_TR);
        b1.setBit(ISOBits.F4_AMOUNT_TR, true);
        message.putISOField(f4);

        ISOField f11=(ISOField)request.getISOField(ISOBits.F11_STAN);
        b1.setBit(ISOBits.F11_STAN, true);
        message.putISOField(f11);

        ISOField f12=(ISOField)request.getISOField(ISOBits.F12_DATE_TIME);
        b1.setBit(ISOBits.F12_DATE_TIME, true);
        message.putISOField(f12);

        ISOField f32=(ISOField)request.getISOField(32);
        b1.setBit(32, true);
        message.putISOField(f32);

        string srn = ""+nnn;
        while(srn.Length<6)
            srn="0"+srn;

        // An actcode of 0 gives "400"; any other value, say 12, is used as is and gives "12".
        int tmpi = 400;
        if(0 == actcode)
            tmpi=400;
        else
            tmpi=actcode;
        
        ISOField f39=new ISOField(39,""+tmpi, 1, conf);
        b1.setBit(39, true);
        message.putISOField(f39);

        ISOField f41=(ISOField)request.getISOField(41);        
        b1.setBit(41, true);
        message.putISOField(f41);

        ISOField f42=(ISOField)request.getISOField(42);        
        b1.setBit(42, true);
        message.putISOField(f42);

        ISOField f49=(ISOField)request.getISOField(49);        
        b1.setBit(49, true);
        message.putISOField(f49);
    }

    /// <summary>
    /// Builds a 0410 response like build1430, but puts actcode in field 39 unchanged, so the
    /// default 0 yields "0". It passes 0 as the third ISOField argument.
    /// </summary>
    private static void build0410(Message request, Message message, Config conf)
    {
        ISOField mti=new ISOField(ISOBits.F_MTI, "0410", conf);
        message.putISOField(mti);

        Bitmap b1=new Bitmap(ISOBits.F0_BITMAP0, conf);
        message.putISOField(b1);
        Bitmap b2=new Bitmap(ISOBits.F1_BITMAP1, conf);
        b1.setBit(ISOBits.F1_BITMAP1, true);
        message.putISOField(b2);
        
        ISOField f2=(ISOField)request.getISOField(ISOBits.F2_PAN);
        b1.setBit(ISOBits.F2_PAN, true);
        message.putISOField(f2);

        ISOField f3=(ISOField)request.getISOField(ISOBits.F3_PROC_CODE);
        b1.setBit(ISOBits.F3_PROC_CODE, true);        
        message.putISOField(f3);

        ISOField f4=(ISOField)request.getISOField(ISOBits.F4_AMOUNT_TR);
        b1.setBit(ISOBits.F4_AMOUNT_TR, true);
        message.putISOField(f4);

        ISOField f11=(ISOField)request.getISOField(ISOBits.F11_STAN);
        b1.setBit(ISOBits.F11_STAN, true);
        message.putISOField(f11);

        ISOField f12=(ISOField)request.getISOField(ISOBits.F12_DATE_TIME);
        b1.setBit(ISOBits.F12_DATE_TIME, true);
        message.putISOField(f12);

        ISOField f32=(ISOField)request.getISOField(32);
        b1.setBit(32, true);
        message.putISOField(f32);

        string srn = ""+nnn;
        while(srn.Length<6)
            srn="0"+srn;

        int tmpi = actcode;

        ISOField f39=new ISOField(39,""+tmpi, 0, conf);
        b1.setBit(39, true);
        message.putISOField(f39);

        ISOField f41=(ISOField)request.getISOField(41);
        b1.setBit(41, true);
        message.putISOField(f41);

        ISOField f42=(ISOField)request.getISOField(42);
        b1.setBit(42, true);
        message.putISOField(f42);

        ISOField f49=(ISOField)request.getISOField(49);
        b1.setBit(49, true);
        message.putISOField(f49);
    }
    

    /// <summary>
    /// Formats two tag-and-value structures with three tags each and prints the results, without a
    /// Config or codec. LLTTVField takes two-character tag strings, and TtLlVField takes two-byte
    /// tags.
    /// </summary>
    public static void tlvlvt(String[] args)
    {
        LLTTVField s1=new LLTTVField();
        // Each setTagValue call adds one tag with its value; the tags here are "01", "02" and
        // "45".
        s1.setTagValue("01", lib.getBytes("12345"));
        s1.setTagValue("02", lib.getBytes("777"));
        s1.setTagValue("45", lib.getBytes("999999999777"));

        // formatTags returns the encoded bytes, printed here as text.
        System.Console.Out.WriteLine("Formatted LLVVTT="+lib.toString(s1.formatTags()));

        TtLlVField s2=new TtLlVField();
        // Values here go through lib.toBytes, while the first structure uses lib.getBytes.
        s2.setTagValue(new byte[]{(byte)0xA0,(byte)0xAC}, lib.toBytes("12345"));
        s2.setTagValue(new byte[]{(byte)0x40,(byte)0x60}, lib.toBytes("777"));
        s2.setTagValue(new byte[]{(byte)0x60,(byte)0x44}, lib.toBytes("999999999777"));

        System.Console.Out.WriteLine("Formatted TtLlV="+lib.toString(s2.formatTags()));
    }
    
    /// <summary>
    /// Builds an 0800 message with a secondary bitmap and formats it packed with bitmap format
    /// turned off. It prints the bytes as text and as hex; there is no parse-back step.
    /// </summary>
    public static void test0800(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));
        iso8583.setDebuglevel(3);

        // conf is changed after the codec was constructed with it.
        conf.setBitmapFormat(false);

        // Field 53 gets type 0 and a maximum of 16, which the 16-character value below fills
        // exactly.
        conf.setCustomType(53, 0, 0);
        conf.setCustomMaxLength(53, 0, 16);
        
        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        long t1=DateTime.Now.ToFileTime();

        for(int test2x=0;test2x<aa;test2x++)
        {
            Message m=new Message();

            ISOField f1 = new ISOField(ISOBits.F_MTI, "0800", conf);
            m.putISOField(f1);

            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
            m.putISOField(f4);

            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true);
            m.putISOField(f5);

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m.putISOField(f9);

            // The STAN is fixed, so every cycle formats the same message.
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "987654", conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m.putISOField(f10);

            ISOField f11 = new ISOField(ISOBits.F18_MCC, "4510", conf);
            f4.setBit(ISOBits.F18_MCC, true);
            m.putISOField(f11);

            ISOField f18 = new ISOField(ISOBits.F19_COUNTRY_ACQID, "323", conf);
            f4.setBit(ISOBits.F19_COUNTRY_ACQID, true);
            m.putISOField(f18);

            ISOField f15 = new ISOField(ISOBits.F53_SECURITY_CONTROLINFO, "7777777777777777", conf);
            f4.setBit(ISOBits.F53_SECURITY_CONTROLINFO, true);
            m.putISOField(f15);

            // Field 70 lies beyond 64, so its bit is set in f5, which bit F1_BITMAP1 in f4
            // announces.
            ISOField f19 = new ISOField(ISOBits.F70_COUNTRY_AUTHAGID, "001", conf);
            f5.setBit(ISOBits.F70_COUNTRY_AUTHAGID, true);
            m.putISOField(f19);

            byte[] ma=null;
                    
            try
            {
                // formatPacked runs with bitmap format false here, the opposite of test2 and
                // testlvarx, which set it true.
                ma=iso8583.formatPacked(m);
                Console.Out.Write("The formatted message='");
                Console.Out.Write(lib.toString(ma));
                Console.Out.Write("'");
                Console.Out.WriteLine();
                Console.Out.WriteLine("Formatting result in hex="+Hex.toString(ma));
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.Write(e.StackTrace);
            }            
            
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }
    
    /// <summary>
    /// Sets the license file path from args[1] when one is given, runs test1 once, and prints the
    /// path read back from Config. The static setter is called before test1 creates its Config.
    /// </summary>
    public static void license(String[] args)
    {
        if(args.Length > 1)
            Config.setLicenseFile(args[1]);
        // This two-element array makes test1 run one cycle (args[1] is "1") with ASCII encoding
        // and debug output left on.
        String[] lx=new string[]{"", "1"};
        test1(lx);
        // Printed whenever test1 returns. test1 catches its own format and parse errors, so this
        // line appears even after a reported error.
        Console.Out.WriteLine("License="+Config.getLicenseFile()+" is ok");
    }
    
    /// <summary>
    /// Round-trips a message that adds a custom header, a footer and fields 59, 60 and 128 with
    /// custom types. It uses formatLLPlain and parseLLPlain and lists fields -3 through 128.
    /// </summary>
    public static void testlvarx(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));
        iso8583.setDebuglevel(3);

        conf.setBitmapFormat(true);

        // The header and footer each get type 1 with a maximum of 10. "ML12345678" fills the
        // header's ten characters exactly, and "MYFOOTER" uses eight.
        conf.setCustomType(ISOBits.FH_IDENT, 0, 1);
        conf.setCustomMaxLength(ISOBits.FH_IDENT, 0, 10);
        conf.setCustomType(ISOBits.FF_FOT, 0, 1);
        conf.setCustomMaxLength(ISOBits.FF_FOT, 0, 10);
        conf.setCustomMaxLength(ISOBits.F41_TERMINAL_ID, 0, 16);
        conf.setCustomMaxLength(ISOBits.F52_PIN_DATA, 0, 16);
        conf.setCustomType(ISOBits.F52_PIN_DATA, 0, 1);
        // Field 59 gets type 16 and field 60 type 15, both with a maximum of 9. "xLvartext" is
        // nine characters and "1311030" is seven.
        conf.setCustomType(ISOBits.F59_TRANSPORT_DATA, 0, 16);
        conf.setCustomMaxLength(ISOBits.F59_TRANSPORT_DATA, 0, 9);
        conf.setCustomType(ISOBits.F60, 0, 15);
        conf.setCustomMaxLength(ISOBits.F60, 0, 9);
        
        int aa=10;
        try
        {
            // Reads args[1] without a length check. A missing or bad value is caught and leaves 10
            // cycles.
            aa = (args != null)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        long t1=DateTime.Now.ToFileTime();

        for(int test2x=0;test2x<aa;test2x++)
        {
            Message m=new Message();

            ISOField f0 = new ISOField(ISOBits.FH_IDENT, "ML12345678", conf);
            // The header and footer fields are put without any setBit call, like the MTI.
            m.putISOField(f0);
            ISOField fff = new ISOField(ISOBits.FF_FOT, "MYFOOTER", conf);
            m.putISOField(fff);

            ISOField f1 = new ISOField(ISOBits.F_MTI, "0100", conf);
            m.putISOField(f1);

            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
            m.putISOField(f4);
            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true);
            m.putISOField(f5);

            ISOField f7 = new ISOField(ISOBits.F3_PROC_CODE, "033000", conf);
            f4.setBit(ISOBits.F3_PROC_CODE, true);
            m.putISOField(f7);
            ISOField f8 = new ISOField(ISOBits.F4_AMOUNT_TR, "250", conf);
            f4.setBit(ISOBits.F4_AMOUNT_TR, true);
            m.putISOField(f8);

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m.putISOField(f9);
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + test2x, conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m.putISOField(f10);
            ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME_LTR, "213059", conf);
            f4.setBit(ISOBits.F12_DATE_TIME_LTR, true);
            m.putISOField(f11);
            ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, "0529", conf);
            f4.setBit(ISOBits.F13_DATE_EFF, true);
            m.putISOField(f12);
            ISOField f15 = new ISOField(ISOBits.F17_DATE_CAPTURE, "0530", conf);
            f4.setBit(ISOBits.F17_DATE_CAPTURE, true);
            m.putISOField(f15);
            ISOField f18 = new ISOField(ISOBits.F35_TRACK2, "4443330000000012=0412000123000", conf);
            f4.setBit(ISOBits.F35_TRACK2, true);
            m.putISOField(f18);
            ISOField f19 = new ISOField(ISOBits.F44_ADD_RESPDATA, "0", conf);
            f4.setBit(ISOBits.F44_ADD_RESPDATA, true);
            m.putISOField(f19);
            ISOField f20 = new ISOField(ISOBits.F48_ADD_DATA_PRIVATE, "900123456789012          010529213059FO00000000", conf);
            f4.setBit(ISOBits.F48_ADD_DATA_PRIVATE, true);
            m.putISOField(f20);
            ISOField f59 = new ISOField(ISOBits.F59_TRANSPORT_DATA, "xLvartext", conf);
            f4.setBit(ISOBits.F59_TRANSPORT_DATA, true);
            m.putISOField(f59);
            ISOField f21 = new ISOField(ISOBits.F60, "1311030", conf);
            f4.setBit(ISOBits.F60, true);
            m.putISOField(f21);
            ISOField f22 = new ISOField(ISOBits.F63, "C", conf);
            f4.setBit(ISOBits.F63, true);
            m.putISOField(f22);
            ISOField f23 = new ISOField(ISOBits.F127, "    MerSpec", conf);
            f5.setBit(ISOBits.F127, true);
            m.putISOField(f23);
            // Field 128 takes the last bit of the secondary bitmap f5.
            ISOField f128 = new ISOField(ISOBits.F128, "xf128x", conf);
            f5.setBit(ISOBits.F128, true);
            m.putISOField(f128);

            byte[] ma=null;
                    
            try
            {
                ma=iso8583.formatLLPlain(m);
                    Console.Out.WriteLine("The formatted message='");
                    Console.Out.Write(lib.toString(ma));
                    Console.Out.WriteLine("'");
                    Console.Out.WriteLine();
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.Write(e.StackTrace);            
            }            
            
            try
            {
                // The parser's result is used directly rather than wrapped in a new Message as in
                // test1.
                Message m2 = iso8583.parseLLPlain(new MemoryStream(ma));
                // Runs to 128 inclusive, one step further than the other tests, so field 128 is
                // listed.
                for(int i2=-3;i2<=128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField((int)i2);
                    if(f!=null)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");        
    }
    
    /// <summary>
    /// Exercises setting and clearing bits on a fresh primary bitmap, printing its string value and
    /// all 64 bits after every change. There are three passes: forwards from 1 to 64, backwards
    /// from 64 to 1, and single bits from 0 to 64.
    /// </summary>
    public static void testbitmap(String[] args)
    {
        int aa=10;
        try
        {
            aa = (args != null)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        long t1=DateTime.Now.ToFileTime();

        Console.Out.WriteLine("Bitmap test..");
        try
        {
            // Each pass starts from a new Bitmap with a default Config, so the passes do not
            // affect each other.
            Bitmap bx0=new Bitmap(ISOBits.F0_BITMAP0, new Config());
            Console.Out.WriteLine("First bitmap with no bits set=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

            // Each step sets and clears bit i, then sets, clears and re-sets bit i+1, then re-sets
            // i. Bits therefore accumulate: after step 1, bits 1 and 2 are on, and after step i,
            // bits 1 to i+1 are on.
            for(int i=1;i<65;i++)
            {
                bx0.setBit(i, true);
                Console.Out.WriteLine("Set bit      "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                bx0.setBit(i, false);
                Console.Out.WriteLine("Unset bit    "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

                // Bit 65 is never touched, because i+1 is used only while i is below 64.
                if(i < 64)
                {
                    int ii = i+1;
                    bx0.setBit(ii, true);
                    Console.Out.WriteLine("Set bit      "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                    bx0.setBit(ii, false);
                    Console.Out.WriteLine("Unset bit    "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                    bx0.setBit(ii, true);
                    Console.Out.WriteLine("Set back bit "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                }
                
                bx0.setBit(i, true);
                Console.Out.WriteLine("Set back bit "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
            }
            Console.Out.WriteLine("Finally bitmap with all bis set="+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

            Console.Out.WriteLine("Bitmap test2 backwards..");
            bx0=new Bitmap(ISOBits.F0_BITMAP0, new Config());
            Console.Out.WriteLine("First bitmap with no bits set=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

            // Mirror pass: bits fill from 64 downward. After step i, bits i-1 to 64 are on, and
            // the last step, with i equal to 1, leaves all 64 on.
            for(int i=64;i>0;i--)
            {
                bx0.setBit(i, true);
                Console.Out.WriteLine("Set bit      "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                bx0.setBit(i, false);
                Console.Out.WriteLine("Unset bit    "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

                if(i > 1)
                {
                    int ii = i-1;
                    bx0.setBit(ii, true);
                    Console.Out.WriteLine("Set bit      "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                    bx0.setBit(ii, false);
                    Console.Out.WriteLine("Unset bit    "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                    bx0.setBit(ii, true);
                    Console.Out.WriteLine("Set back bit "+ii+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                }
                
                bx0.setBit(i, true);
                Console.Out.WriteLine("Set back bit "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
            }
            Console.Out.WriteLine("Finally bitmap with all bis set="+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

            Console.Out.WriteLine("Bitmap test3 singlebit..");
            bx0=new Bitmap(ISOBits.F0_BITMAP0, new Config());
            Console.Out.WriteLine("First bitmap with no bits set=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));

            // Starts at 0 and ends at 64 to probe both ends. Each bit is cleared right after it is
            // set, so at most one bit is on at a time. An exception ends all remaining passes
            // through the outer catch.
            for(int i=0;i<65;i++)
            {
                bx0.setBit(i, true);
                Console.Out.WriteLine("Set bit      "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
                bx0.setBit(i, false);
                Console.Out.WriteLine("Unset bit    "+i+" bi contents=\t"+bx0.getStringValue()+" \t\tbits="+printBits(bx0));
            }
        }
        catch(Exception e)
        {
            Console.Out.Write(e.StackTrace);            
        }
        
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");        
    }    

    /// <summary>
    /// Renders bits 1 to 64 as '0' or '1' in groups of eight, each group followed by a space,
    /// giving 72 characters. With only bit 9 set, the text starts "00000000 10000000 " and is
    /// followed by six more zero groups.
    /// </summary>
    public static string printBits(Bitmap bx)
    {
        string sx="";
        for(int i=1;i<65;i++)
        {            
            if(bx.getBit(i))
                sx+="1";
            else
                sx+="0";
            if(i>0 && i%8==0)
                sx+=" ";        
        }
        return sx;
    }    

    /// <summary>
    /// Multi-threaded test server on 127.0.0.1. It starts one encsrvsession thread per client, and
    /// each thread keeps its connection open for many requests. The arguments are port and action
    /// code. The listener is stopped when the accept loop ends through an exception.
    /// </summary>
    public  static void enternetsrv(String[] args)
    {        
        int port=9000;
        try
        {
            port = (args != null && args.Length > 1)?lib.toInt(args[1]):9000;
        }
        catch(Exception e)
        {
            port=9000;
        }

        try
        {
            actcode = (args != null && args.Length > 2)?lib.toInt(args[2]):0;
        }
        catch(Exception e)
        {
            actcode =0;
        }

        TcpListener tcpl = null;
        try
        {
            IPAddress lip = IPAddress.Parse("127.0.0.1");
            tcpl = new TcpListener(lip,port);
            tcpl.Start();
            Console.Out.WriteLine("Server socket at "+port+" ok");
        }
        catch(Exception e)
        {
            Console.Out.WriteLine("There was error creating server socket "+e);
            Console.Out.WriteLine(e.StackTrace);
            return;
        }

        try
        {
            while(true)
            {
                // The accepted socket goes through the static tmpSock, because ThreadStart passes
                // nothing to the new thread.
                tmpSock=tcpl.AcceptSocket();
                nnn++;
                Console.Out.WriteLine("New client accepted "+nnn);
                // Each client gets its own thread, and the accept loop goes straight back to
                // waiting.
                System.Threading.Thread t1=new System.Threading.Thread(new System.Threading.ThreadStart(encsrvsession));
                t1.Start();
                // The half-second pause gives the new thread time to copy tmpSock before the next
                // accept overwrites it.
                System.Threading.Thread.Sleep(500);
            }
        }
        catch(Exception e)
        {
            Console.Out.WriteLine("There was error accepting new client "+e);
            Console.Out.WriteLine(e.StackTrace);
        }
        finally
        {
            // Runs when the accept loop leaves through an exception, releasing the port.
            tcpl.Stop();
        }
    }

    /// <summary>
    /// Serves one client until an exception ends the session. It reads requests with parseLLPlain
    /// in a loop, answers 0800 with createEnc0810 and 0100 with createEnc0110, and ignores other
    /// MTIs. Each session builds its own Config and codec, so sessions share only the static
    /// fields.
    /// </summary>
    public static void encsrvsession()
    {
        // Takes the socket from the hand-off slot and clears the slot.
        Socket s = tmpSock;
        tmpSock=null;

        Stream ins =null;
        Stream ous =null;
        // Two NetworkStreams over the same socket, one per direction. finally closes them before
        // the socket.
        ins = new NetworkStream(s);
        ous = new NetworkStream(s);

        // Config and codec are created per session, so one session's debug output settings do not
        // touch another's codec.
        Config conf=createEncConf();        
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setDebuglevel(2);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        try
        {
            // There is no normal exit from this loop. It ends only when parsing, building or
            // writing throws, and finally then closes the streams and socket.
            while(true)
            {
                Message req=null;
                req=iso8583.parseLLPlain(ins);

                Message resp=null;
                // Both MTI checks run on every request. At most one matches; a request matching
                // neither gets no reply, and the session goes on reading.
                if("0800".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    resp=createEnc0810(req, conf);
                    Console.Out.WriteLine("Sending login response "+nnn);
                    // Replies use formatLLPlain, which matches the client's parseLLPlain.
                    byte[] ma=iso8583.formatLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }
                if("0100".Equals(((ISOField)req.getISOField(ISOBits.MTI)).getStringValue()))
                {
                    resp=createEnc0110(req, conf);
                    Console.Out.WriteLine("Sending response "+nnn);
                    byte[] ma=iso8583.formatLLPlain(resp);
                    if(iso8583.getDebuglevel()>0)
                        Console.Out.WriteLine("response '"+lib.toString(ma)+"'");
                    ous.Write(ma,0,ma.Length);
                    ous.Flush();
                }
            }
        }
        catch(Exception e)
        {
            Console.Out.WriteLine("Error in server session, sessin will end");
            Console.Out.Write(e.StackTrace);
        }
        finally
        {
            if(ins != null)
            {
                ins.Close();
            }
            if(ous != null)
            {
                ous.Close();
            }
            if(s != null)
            {
                s.Close();
            }
        }
    }

    /// <summary>
    /// Test client for enternetsrv. It connects to host:port once, sends an 0800 login and requires
    /// "00" in field 39 of the reply. It then sends n 0100 requests on the same connection, one per
    /// second, reading a reply after each. The STAN counts up from 1 across both phases.
    /// </summary>
    public  static void enternetcli(String[] args)
    {
        Config conf=createEncConf();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setDebuglevel(3);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));

        bool debug=true;
        int aa=10;
        int port=9000;
        string host="127.0.0.1";
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            // A count that does not parse falls back to one cycle.
            aa=1;
        }

        try
        {
            port = (args != null && args.Length > 2)?lib.toInt(args[2]):9000;
        }
        catch(Exception e)
        {
            port=9000;
        }
        // The fourth argument is taken as the host name, unless it is "nodebug".
        if(args != null && args.Length > 3 && !"nodebug".Equals(args[3]))
            host=args[3];

        try
        {
            // Passing "nodebug" in args[3] turns off debug output, and the host then stays at
            // 127.0.0.1.
            if(args != null && args.Length > 3 && "nodebug".Equals(args[3]))
            {
                iso8583.setDebuglevel(0);
                iso8583.setOutput(null);
                debug=false;
            }
        }
        catch(Exception e)
        {
        }

        long t1=DateTime.Now.ToFileTime();

        // Shared STAN counter, pre-incremented at each use: the login takes 1 and the requests
        // take 2, 3 and so on.
        int stan=0;
        Socket soc = null;
        Stream ins =null;
        Stream ous =null;
        ins=null;
        ous=null;
        try
        {
            soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Unlike client, this connects by host name or address, so a remote server can be
            // reached.
            soc.Connect(host,port);
            ins = new NetworkStream(soc);
            ous = new NetworkStream(soc);
        
            // The login message is built with the current UTC time and STAN 1.
            Message login=createEnc0800(++stan,conf);
            byte[] ma=iso8583.formatLLPlain(login);
            if(debug)
            {
                Console.Out.Write("The formatted message='");
                Console.Out.Write(lib.toString(ma));
                Console.Out.WriteLine("'");
                Console.Out.WriteLine();
            }
            ous.Write(ma,0,ma.Length);
            ous.Flush();
            Console.Out.WriteLine("Sent login message stan="+stan);
            // Reads exactly one reply before checking field 39.
            Message logRes = new Message(iso8583.parseLLPlain(ins));
            for(int i2=-3;i2<128;i2++)
            {
                ISOField f=(ISOField)logRes.getISOField((int)i2);
                if(f!=null && debug)
                    Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
            }
            // Field 39 of the login reply decides whether to continue. A reply without field 39
            // leaves f39 null, and the resulting exception takes the catch path, which closes
            // everything.
            ISOField f39=(ISOField)logRes.getISOField(ISOBits.F39_ACTION_CODE);
            Console.Out.WriteLine("Received login response="+f39.getStringValue());
            // Anything other than exactly "00" closes the writer, reader and socket and returns
            // without sending requests.
            if(!"00".Equals(f39.getStringValue()))
            {
                Console.Out.WriteLine("Invalid login response, terminating..");
                ous.Close();
                ins.Close();
                soc.Close();
                return;
            }
        }
        catch(Exception e)
        {
            // On any login failure the streams and socket are closed and the routine returns,
            // skipping the timing line.
            Console.Out.WriteLine("There was error formatting/sending login message ");
            Console.Out.WriteLine(e.StackTrace);
            if(ous != null) ous.Close();
            if(ins != null) ins.Close();
            if(soc != null) soc.Close();
            return;
        }
        // Two-second pause between the login and the first request.
        System.Threading.Thread.Sleep(2000);
        try
        {
            byte[] ma=null;
            for(int test1x=0;test1x<aa;test1x++)
            {
                // Amounts cycle through 1000, 2500, 4000 and 5500 for cycles 0 to 3 and then
                // repeat. createEnc0110 returns "05" above 5000, so every fourth request gets
                // "05".
                long amt=(test1x%4)*1500+1000;

                Message m0=createEnc0100(++stan,amt,conf);
                ma=iso8583.formatLLPlain(m0);
                if(debug)
                {
                    Console.Out.WriteLine("The formatted message='");
                    Console.Out.Write(lib.toString(ma));
                    Console.Out.WriteLine("'");
                    Console.Out.WriteLine();
                }
                ous.Write(ma,0,ma.Length);
                ous.Flush();
                Console.Out.WriteLine("Sent auth message stan="+stan);
                // Each request waits for its reply before the next one is sent, so requests and
                // replies stay in step on the single connection.
                Message m0r = iso8583.parseLLPlain(ins);
                Console.Out.WriteLine("Got auth message response");
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m0r.getISOField((int)i2);
                    if(f!=null && debug)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
                // One-second gap between requests.
                System.Threading.Thread.Sleep(1000);
            }
        }
        catch(Exception e)
        {
            Console.Out.WriteLine("There was error formatting/sending message ");
            Console.Out.WriteLine(e.StackTrace);
        }
        finally
        {
            // Cleanup after the request loop, reached whether it finished or failed. Each close
            // swallows its own failure.
            if(ous != null)
            {
                try{ous.Close();ous=null;}catch(Exception exc){}
            }
            if(ins != null)
            {
                try{ins.Close();ins=null;}catch(Exception exc){}
            }
            if(soc != null)
            {
                try{soc.Close();soc=null;}catch(Exception exc){}
            }
        }

        // The time includes the 2-second pause and 1 second per request, so it mostly reflects
        // those sleeps: 5 requests take at least 7000 ms.
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }
    
    /// <summary>
    /// Config used by both enternetsrv sessions and enternetcli, so both sides format and parse
    /// alike. It turns bitmap format on and sets custom maximum lengths and types for fields 15,
    /// 22, 26, 52, 90 and 95. Each call returns a new Config.
    /// </summary>
    public static Config createEncConf()
    {
        Config conf=new Config();
        conf.setBitmapFormat(true);
        conf.setCustomMaxLength(ISOBits.F15_DATE_SETTL, 0, 6);           
        conf.setCustomType(ISOBits.F15_DATE_SETTL, 0, 0);           
        conf.setCustomMaxLength(ISOBits.F22_POSDATACODE, 0, 3);           
        conf.setCustomType(ISOBits.F22_POSDATACODE, 0, 0);           
        conf.setCustomMaxLength(ISOBits.F26_CARDACBUSCODE, 0, 2);           
        conf.setCustomType(ISOBits.F26_CARDACBUSCODE, 0, 0);           
        conf.setCustomMaxLength(ISOBits.F52_PIN_DATA, 0, 16);
        conf.setCustomType(ISOBits.F52_PIN_DATA, 0, 1);
        conf.setCustomMaxLength(ISOBits.F90_ORIG_MSG_ID_INFO, 0, 42);
        conf.setCustomType(ISOBits.F90_ORIG_MSG_ID_INFO, 0, 0);
        conf.setCustomMaxLength(ISOBits.F95_CARD_ISSREFDATA, 0, 42);
        conf.setCustomType(ISOBits.F95_CARD_ISSREFDATA, 0, 1);                
        return conf;
    }
    
    /// <summary>
    /// Builds the login request: MTI 0800, the time in field 7, the given STAN in field 11, a fixed
    /// field 32, and field 70 flagged in the secondary bitmap.
    /// </summary>
    public static Message createEnc0800(int stan, Config conf)
    {        
        Message m0800=new Message();
        ISOField f1 = new ISOField(ISOBits.F_MTI, "0800", conf);
        m0800.putISOField(f1);
        Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
        m0800.putISOField(f4);
        Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
        f4.setBit(ISOBits.F1_BITMAP1, true);
        m0800.putISOField(f5);

        // UTC time formatted as MMddHHmmss: two digits each for month, day, hour, minute and
        // second, ten digits in all.
        string x1 =DateTime.UtcNow.ToString("MMddHHmmss");
        ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, x1, conf);
        f4.setBit(ISOBits.F7_DATETIME_TR, true);
        m0800.putISOField(f9);

        // The STAN is written as a decimal number without padding, so 1 becomes "1".
        ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + stan, conf);
        f4.setBit(ISOBits.F11_STAN, true);
        m0800.putISOField(f10);

        ISOField f16 = new ISOField(ISOBits.F32_AQID, "12300123", conf);
        f4.setBit(ISOBits.F32_AQID, true);
        m0800.putISOField(f16);

        ISOField f19 = new ISOField(ISOBits.F70_COUNTRY_AUTHAGID, "001", conf);
        f5.setBit(ISOBits.F70_COUNTRY_AUTHAGID, true);
        m0800.putISOField(f19);
        return m0800;
    }

    /// <summary>
    /// Builds the login reply. It copies the STAN and field 70 from the request into new fields,
    /// copies field 32 only when present, stamps a fresh UTC time and puts "00" in field 39. Fields
    /// 11 and 70 must be in the request; a missing one throws, and the calling session then ends.
    /// </summary>
    public static Message createEnc0810(Message msg800in, Config conf)
    {        
        Message m0800=new Message();
        ISOField f1 = new ISOField(ISOBits.F_MTI, "0810", conf);
        m0800.putISOField(f1);
        Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, conf);
        m0800.putISOField(f4);
        Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, conf);
        f4.setBit(ISOBits.F1_BITMAP1, true);
        m0800.putISOField(f5);

        string x1 =DateTime.UtcNow.ToString("MMddHHmmss");
        ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, x1, conf);
        f4.setBit(ISOBits.F7_DATETIME_TR, true);
        m0800.putISOField(f9);

        ISOField f10 = (ISOField)msg800in.getISOField(ISOBits.F11_STAN);
        // A new field is built from the request value's string rather than reusing the request's
        // field object.
        ISOField f10new = new ISOField(ISOBits.F11_STAN, f10.getStringValue(), conf);
        f4.setBit(ISOBits.F11_STAN, true);
        m0800.putISOField(f10new);

        ISOField f16 = (ISOField)msg800in.getISOField(ISOBits.F32_AQID);
        if(f16 != null)
        {
            ISOField f16new = new ISOField(ISOBits.F32_AQID, f16.getStringValue(), conf);
            f4.setBit(ISOBits.F32_AQID, true);
            m0800.putISOField(f16new);
        }

        // The reply carries "00" in every case, which is exactly what enternetcli requires to go
        // on.
        ISOField f13 = new ISOField(ISOBits.F39_ACTION_CODE, "00", conf);
        f4.setBit(ISOBits.F39_ACTION_CODE, true);
        m0800.putISOField(f13);

        ISOField f19 = (ISOField)msg800in.getISOField(ISOBits.F70_COUNTRY_AUTHAGID);
        ISOField f19new = new ISOField(ISOBits.F70_COUNTRY_AUTHAGID, f19.getStringValue(), conf);
        f5.setBit(ISOBits.F70_COUNTRY_AUTHAGID, true);
        m0800.putISOField(f19new);
        return m0800;
    }
        
    /// <summary>
    /// Builds an 0100 request with fixed values in most fields. Only the STAN, the amount and the
    /// time-based fields vary between calls.
    /// </summary>
    public static Message createEnc0100(int stan, long amt, Config conf)
    {        
        Message m0100=new Message();
        ISOField fmti = new ISOField(ISOBits.F_MTI, "0100", conf);
        m0100.putISOField(fmti);
        Bitmap f0=new Bitmap(ISOBits.F0_BITMAP0, conf);
        m0100.putISOField(f0);

        // pan
        ISOField f2 = new ISOField(ISOBits.F2_PAN, "4211230000000001", conf);
        f0.setBit(ISOBits.F2_PAN, true);
        m0100.putISOField(f2);

        // processing code
        ISOField f3 = new ISOField(ISOBits.F3_PROC_CODE, "000000", conf);
        f0.setBit(ISOBits.F3_PROC_CODE, true);
        m0100.putISOField(f3);

        // amount
        ISOField f4 = new ISOField(ISOBits.F4_AMOUNT_TR, "" + amt, conf);
        // The amount is unpadded decimal text, so 2500 becomes "2500". createEnc0110 reads it back
        // with getLongValue.
        f0.setBit(ISOBits.F4_AMOUNT_TR, true);
        m0100.putISOField(f4);

        // time
        string x1 =DateTime.UtcNow.ToString("MMddHHmmss");
        ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, x1, conf);
        f0.setBit(ISOBits.F7_DATETIME_TR, true);
        m0100.putISOField(f9);

        // stan
        ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + stan, conf);
        f0.setBit(ISOBits.F11_STAN, true);
        m0100.putISOField(f10);

        // Fields 12, 13 and 37 use local time while field 7 uses UTC, so near midnight or with a
        // large offset they can show a different hour or day.
        string x2 = DateTime.Now.ToString("HHmmss");
        ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME, x2, conf);
        f0.setBit(ISOBits.F12_DATE_TIME, true);
        m0100.putISOField(f11);

        string x3 = DateTime.Now.ToString("MMdd");
        ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, x3, conf);
        f0.setBit(ISOBits.F13_DATE_EFF, true);
        m0100.putISOField(f12);

        // Field 14 gets a fixed four-character value.
        string x4 = "1407";
        ISOField f14 = new ISOField(ISOBits.F14_DATE_EXP, x4, conf);
        f0.setBit(ISOBits.F14_DATE_EXP, true);
        m0100.putISOField(f14);        

        // MCC
        ISOField f18 = new ISOField(ISOBits.F18_MCC, "5555", conf);
        f0.setBit(ISOBits.F18_MCC, true);
        m0100.putISOField(f18);        

        // posdata
        ISOField f22 = new ISOField(ISOBits.F22_POSDATACODE, "010", conf);
        f0.setBit(ISOBits.F22_POSDATACODE, true);
        m0100.putISOField(f22);        

        ISOField f25 = new ISOField(ISOBits.F25_MSGREASONCODE, "00", conf);
        f0.setBit(ISOBits.F25_MSGREASONCODE, true);
        m0100.putISOField(f25);        

        // aq id
        ISOField f32 = new ISOField(ISOBits.F32_AQID, "1110000345", conf);
        f0.setBit(ISOBits.F32_AQID, true);
        m0100.putISOField(f32);        

        // RRF
        string x5 =DateTime.Now.ToString("MMddHHmmss");
        // "RT" plus ten time digits gives a twelve-character value.
        ISOField f37 = new ISOField(ISOBits.F37_RETR_REFNO, "RT" + x5, conf);
        f0.setBit(ISOBits.F37_RETR_REFNO, true);
        m0100.putISOField(f37);        
        
        // terminal-id
        ISOField f41 = new ISOField(ISOBits.F41_TERMINAL_ID, "TERM1234", conf);
        f0.setBit(ISOBits.F41_TERMINAL_ID, true);
        m0100.putISOField(f41);        

        // cardacc-id
        ISOField f42 = new ISOField(ISOBits.F42_CARDACC_ID, "MERCHANT7777777", conf);
        f0.setBit(ISOBits.F42_CARDACC_ID, true);
        m0100.putISOField(f42);        

        // name and location
        string f43name = padTrunc("Merchant 7777",22);
        string f43city = padTrunc("Paris",13);
        string f43state = padTrunc("",3);
        string f43country = padTrunc("FR",2);
        // padTrunc fixes each part's width, 22 + 13 + 3 + 2 = 40 characters. "Merchant 7777" gets
        // nine trailing spaces, "Paris" gets eight, the empty state becomes three spaces, and "FR"
        // stays as is.
        ISOField f43 = new ISOField(ISOBits.F43_CARDACC_NAMLOC, f43name+f43city+f43state+f43country, conf);
        f0.setBit(ISOBits.F43_CARDACC_NAMLOC, true);
        m0100.putISOField(f43);        

        // currency
        string x6 ="978";
        ISOField f49 = new ISOField(ISOBits.F49_CURRENCY_TR, x6, conf);
        f0.setBit(ISOBits.F49_CURRENCY_TR, true);
        m0100.putISOField(f49);        

        return m0100;
    }
    
    /// <summary>
    /// Builds the reply to an 0100. It echoes fields 2, 3, 4, 11, 18, 32 and 49 into new fields and
    /// adds a fresh UTC time, an approval code from the shared counter and a response code chosen
    /// by the amount. Every echoed field must be present in the request; a missing one throws, and
    /// the session then ends.
    /// </summary>
    public static Message createEnc0110(Message msg0100in, Config conf)
    {        
        Message m0110=new Message();
        ISOField fmti = new ISOField(ISOBits.F_MTI, "0110", conf);
        m0110.putISOField(fmti);
        Bitmap f0=new Bitmap(ISOBits.F0_BITMAP0, conf);
        m0110.putISOField(f0);

        // res fields
        
        // pan
        ISOField f2i = (ISOField)msg0100in.getISOField(ISOBits.F2_PAN);
        // Each echoed field is rebuilt from the request value's string with this session's conf.
        ISOField f2 = new ISOField(ISOBits.F2_PAN, f2i.getStringValue(), conf);
        f0.setBit(ISOBits.F2_PAN, true);
        m0110.putISOField(f2);

        // processing code
        ISOField f3i = (ISOField)msg0100in.getISOField(ISOBits.F3_PROC_CODE);
        ISOField f3 = new ISOField(ISOBits.F3_PROC_CODE, f3i.getStringValue(), conf);
        f0.setBit(ISOBits.F3_PROC_CODE, true);
        m0110.putISOField(f3);

        // amount
        ISOField f4i = (ISOField)msg0100in.getISOField(ISOBits.F4_AMOUNT_TR);
        ISOField f4 = new ISOField(ISOBits.F4_AMOUNT_TR, f4i.getStringValue(), conf);
        f0.setBit(ISOBits.F4_AMOUNT_TR, true);
        m0110.putISOField(f4);

        // time
        string x1 =DateTime.UtcNow.ToString("MMddHHmmss");
        ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, x1, conf);
        f0.setBit(ISOBits.F7_DATETIME_TR, true);
        m0110.putISOField(f9);

        // stan
        ISOField f10i = (ISOField)msg0100in.getISOField(ISOBits.F11_STAN);
        ISOField f10 = new ISOField(ISOBits.F11_STAN,f10i.getStringValue(), conf);
        f0.setBit(ISOBits.F11_STAN, true);
        m0110.putISOField(f10);

        // mcc
        ISOField f18i = (ISOField)msg0100in.getISOField(ISOBits.F18_MCC);
        ISOField f18 = new ISOField(ISOBits.F18_MCC, f18i.getStringValue(), conf);
        f0.setBit(ISOBits.F18_MCC, true);
        m0110.putISOField(f18);

        // aqid
        ISOField f32i = (ISOField)msg0100in.getISOField(ISOBits.F32_AQID);
        ISOField f32 = new ISOField(ISOBits.F32_AQID, f32i.getStringValue(), conf);
        f0.setBit(ISOBits.F32_AQID, true);
        m0110.putISOField(f32);

        // approval code
        string x3 = padTrunc(""+(System.Threading.Interlocked.Increment(ref approvalCounter)-1), 6);
        // Interlocked.Increment returns the new value, so subtracting 1 gives the value before the
        // increment: the first call takes 1 and leaves 2. padTrunc then right-pads it with spaces
        // to six characters, giving "1     ".
        ISOField f38 = new ISOField(ISOBits.F38_APPR_CODE, x3, conf);
        f0.setBit(ISOBits.F38_APPR_CODE, true);
        m0110.putISOField(f38);

        // response code
        string rsp = "00";
        // Amounts above 5000 get "05" and anything up to and including 5000 gets "00", so 5500
        // gets "05" and 5000 gets "00".
        long iamt= f4i.getLongValue();
        if(iamt > 5000)
            rsp="05";
        ISOField f39 = new ISOField(ISOBits.F39_ACTION_CODE, rsp, conf);
        f0.setBit(ISOBits.F39_ACTION_CODE, true);
        m0110.putISOField(f39);

        // currency
        ISOField f49i = (ISOField)msg0100in.getISOField(ISOBits.F49_CURRENCY_TR);
        ISOField f49 = new ISOField(ISOBits.F49_CURRENCY_TR, f49i.getStringValue(), conf);
        f0.setBit(ISOBits.F49_CURRENCY_TR, true);
        m0110.putISOField(f49);

        return m0110;
    }

    /// <summary>
    /// Forces a string to exactly toLen characters. Null counts as empty, longer input is cut to
    /// its first toLen characters, and shorter input is padded on the right with spaces.
    /// padTrunc("ABCDEFG", 4) gives "ABCD" and padTrunc("AB", 4) gives "AB  ".
    /// </summary>
    public static string padTrunc(string ins, int toLen)
    {
        if(ins ==null)
            ins="";

        if(ins.Length > toLen)
            ins = ins.Substring(0,toLen);
        
        while(ins.Length < toLen)
            ins+=" ";
        return ins;
    }
    
    /// <summary>
    /// Parses a fixed packed message that follows a short binary header, re-formats it, and wraps
    /// header and body in a two-byte length prefix. It then unwraps that frame and parses the body
    /// again. For fields with type code 1, 3 or 5 it also prints the raw value converted from
    /// EBCDIC.
    /// </summary>
    public  static void testhcom(string[] args)
    {        
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));
        iso8583.setDebuglevel(3);        

        // Only the byte length of this header pattern is used. That many leading bytes of each
        // sample are split off as the header.
        byte[] oamsgb =Hex.fromString("6001158000");
        int hlen=oamsgb.Length;
        conf.setCustomType(ISOBits.F22_POSDATACODE, 0, 0);
        conf.setCustomMaxLength(ISOBits.F22_POSDATACODE, 0, 3);        
        // Enables the packed track 2 padding option; it is set before any parse.
        conf.setPackedTrack2PaddedRightWithF(true);
        
        int aa=10;
        try
        {
            aa = (args != null && args.Length > 1)?lib.toInt(args[1]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }
        long t1=DateTime.Now.ToFileTime();

        for(int testx=0;testx<aa;testx++)
        {
            // The hex sample is turned into bytes anew each cycle, and its leading hlen bytes are
            // the header.
            byte[] msgb =Hex.fromString("600115800002003020078020C0020400400000000000020000548600510003011500374386160000003333D08122011791385000000FF1F1F7F0F0F0F7F7F0F0F0F0F0F1F9F1F0F0F0F0F7F7F701369F2608890B2725BF2F8B875F2A02045882025C008407A00000000310109505408000C0009A030809029C01009F02060000000002009F03060000000000009F0902008C9F100706010A03A020009F1A0204589F1E0835303137343438389F2701809F3303E0B8C89F34035E03009F3501229F3602002F9F3704BA6CD19F9F4104005483019F5301520006F0F0F1F1F9F94040404040404040404040404040404040404040");
            Message message =null;
            byte[] msgb2 =new byte[hlen];
            try
            {
                Console.Out.WriteLine("Message to parse: '"+lib.toString(msgb) +"'");
                BinaryReader br=new BinaryReader(new MemoryStream(msgb));
                msgb2 = br.ReadBytes(msgb2.Length);
                // parsePacked reads from the reader's stream after the header bytes have been
                // taken.
                message = iso8583.parsePacked(br.BaseStream);
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.Write(e.StackTrace);
            }

            byte[] msgb3=null;            
            try
            {
                BinaryString bs=new BinaryString();
                bs.append(msgb2);
                bs.append(iso8583.formatPacked(message));
                // The prefix counts header plus body but not its own two bytes: an 8-byte header
                // and a 120-byte body give 128. The short cast wraps totals above 32767.
                short s1 = (short)bs.length();
                byte[] s2=lib.toBytes(s1);                
                Console.Out.WriteLine("Prepending length 2 bytes and value "+s1+" ("+Hex.toString(s2)+")");
                // prepend puts the two length bytes in front, giving the order length, header,
                // body.
                bs.prepend(s2);
                msgb3=bs.getData();
                Console.Out.WriteLine("The length, cust header and formatted message ='");
                Console.Out.Write(lib.toString(msgb3));
                Console.Out.WriteLine("'");
                Console.Out.WriteLine();
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.WriteLine(e.StackTrace);
            }

            try
            {                
                BinaryReader br=new BinaryReader(new MemoryStream(msgb3));

                // Undoes the frame in order: two length bytes, then the header, then lval minus
                // the header length for the body. With the 128 example above, that reads 2, 8 and
                // 120 bytes.
                byte[] tb1 = br.ReadBytes(2);
                short lval=lib.parseShort(tb1);
                Console.Out.WriteLine("Length is "+lval);
                msgb2 = br.ReadBytes((msgb2.Length));
                Console.Out.WriteLine("Header is "+ Hex.toString(msgb2));
                byte[] tb2 = br.ReadBytes((lval-msgb2.Length));                

                // This parsePacked overload takes the body bytes directly rather than a stream.
                Message m3=iso8583.parsePacked(tb2);
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m3.getISOField((int)i2);
                    if(f!=null)
                    {
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                        // Type codes are compared as bare numbers; codes 1, 3 and 5 also get the
                        // EBCDIC-to-ASCII view of the raw bytes.
                        if(f.getType() == 3 || f.getType() == 5 || f.getType() == 1)
                        {
                            Console.Out.WriteLine("value from ebcdic "+i2+"='"+lib.toString(EBCDIC.toAscii(f.getBinaryValue()))+"'");
                        }
                    }

                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.WriteLine(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

    /// <summary>
    /// Like test1, but with a version argument of 0, 1 or 2 passed to every field and bitmap
    /// constructor and used as the first MTI digit. The arguments are version, count and nodebug. A
    /// version outside 0 to 2 stops the routine with a message before any work.
    /// </summary>
    public static void testx100(String[] args)
    {
        Config conf=new Config();
        ISO8583II iso8583=new ISO8583II(conf);
        iso8583.setOutput(new BinaryWriter(Console.OpenStandardOutput()));
        iso8583.setDebuglevel(3);

        bool debug=true;
        int ver=0;
        try
        {
            // A version argument that does not parse becomes 0 rather than being rejected.
            ver = (args != null && args.Length > 1)?lib.toInt(args[1]):0;
        }
        catch(Exception e)
        {
            ver=0;
        }

        if(ver > 2 || ver < 0)
        {
            Console.Out.WriteLine("Invalid version "+ver+" valid values are 0,1,2");
            return;
        }

        int aa=10;
        try
        {
            aa = (args != null && args.Length > 2)?lib.toInt(args[2]):10;
        }
        catch(Exception e)
        {
            aa=10;
        }

        try
        {
            if(args != null && args.Length > 3 && "nodebug".Equals(args[3]))
            {
                iso8583.setDebuglevel(0);
                iso8583.setOutput(null);
                debug=false;
            }
        }
        catch(Exception e)
        {
        }

        long t1=DateTime.Now.ToFileTime();
        for(int testx=0;testx<aa;testx++)
        {
            Message m1=new Message();

            // The version becomes the leading MTI digit: 0 gives "0100", 1 gives "1100" and 2
            // gives "2100".
            ISOField f3 = new ISOField(ISOBits.F_MTI, ver+"100", ver, conf);
            m1.putISOField(f3);
            // Both bitmaps start from a new eight-byte array plus the version.
            Bitmap f4 = new Bitmap(ISOBits.F0_BITMAP0, new byte[8], ver, conf);
            m1.putISOField(f4);
            Bitmap f5 = new Bitmap(ISOBits.F1_BITMAP1, new byte[8], ver, conf);
            f4.setBit(ISOBits.F1_BITMAP1, true);
            m1.putISOField(f5);

            ISOField f7 = new ISOField(ISOBits.F3_PROC_CODE, "033000", ver, conf);
            f4.setBit(ISOBits.F3_PROC_CODE, true);
            m1.putISOField(f7);
            ISOField f8 = new ISOField(ISOBits.F4_AMOUNT_TR, "250", ver, conf);
            f4.setBit(ISOBits.F4_AMOUNT_TR, true);
            m1.putISOField(f8);

            ISOField f9 = new ISOField(ISOBits.F7_DATETIME_TR, "0529213059", ver, conf);
            f4.setBit(ISOBits.F7_DATETIME_TR, true);
            m1.putISOField(f9);
            ISOField f10 = new ISOField(ISOBits.F11_STAN, "" + testx, ver, conf);
            f4.setBit(ISOBits.F11_STAN, true);
            m1.putISOField(f10);
            ISOField f11 = new ISOField(ISOBits.F12_DATE_TIME_LTR, "213059", ver, conf);
            f4.setBit(ISOBits.F12_DATE_TIME_LTR, true);
            m1.putISOField(f11);
            ISOField f12 = new ISOField(ISOBits.F13_DATE_EFF, "0529", ver, conf);
            f4.setBit(ISOBits.F13_DATE_EFF, true);
            m1.putISOField(f12);
            ISOField f15 = new ISOField(ISOBits.F17_DATE_CAPTURE, "0530", ver, conf);
            f4.setBit(ISOBits.F17_DATE_CAPTURE, true);
            m1.putISOField(f15);
            ISOField f18 = new ISOField(ISOBits.F35_TRACK2, "4443330000000012=0412000123000", ver, conf);
            f4.setBit(ISOBits.F35_TRACK2, true);
            m1.putISOField(f18);
            ISOField f19 = new ISOField(ISOBits.F44_ADD_RESPDATA, "0", ver, conf);
            f4.setBit(ISOBits.F44_ADD_RESPDATA, true);
            m1.putISOField(f19);
            ISOField f20 = new ISOField(ISOBits.F48_ADD_DATA_PRIVATE, "900123456789012          010529213059FO00000000", ver, conf);
            f4.setBit(ISOBits.F48_ADD_DATA_PRIVATE, true);
            m1.putISOField(f20);
            ISOField f21 = new ISOField(ISOBits.F60, "1311030", ver, conf);
            f4.setBit(ISOBits.F60, true);
            m1.putISOField(f21);
            ISOField f22 = new ISOField(ISOBits.F63, "C", ver, conf);
            f4.setBit(ISOBits.F63, true);
            m1.putISOField(f22);
            ISOField f23 = new ISOField(ISOBits.F127, "    MerSpec", ver, conf);
            f5.setBit(ISOBits.F127, true);
            m1.putISOField(f23);

            byte[] ma=null;

            try
            {
                // As in test1, nodebug hides the formatted bytes and the field list, leaving
                // mostly the timing line.
                ma=iso8583.formatLLPlain(m1);
                if(debug)
                {
                    Console.Out.Write("The formatted message='");
                    Console.Out.Write(lib.toString(ma));
                    Console.Out.WriteLine("'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error formatting message ");
                Console.Out.WriteLine(e.StackTrace);
            }

            try
            {
                Message m2 = new Message(iso8583.parseLLPlain(new MemoryStream(ma)));
                for(int i2=-3;i2<128;i2++)
                {
                    ISOField f=(ISOField)m2.getISOField(i2);
                    if(f!=null && debug)
                        Console.Out.WriteLine("Found field "+i2+"='"+f.getStringValue()+"'");
                }
            }
            catch(Exception e)
            {
                Console.Out.WriteLine("There was error parsing message ");
                Console.Out.WriteLine(e.StackTrace);
            }
        }
        long t2=DateTime.Now.ToFileTime();
        Console.Out.WriteLine(""+aa+" cycles done in "+((t2-t1)/10000)+" ms");
    }

}
}
