/*
 * Reads one argument of the form directory~mode and runs a setup step chosen by the mode: 0 writes
 * Config.ini, builds CAB files with cabwiz.exe, installs through CEAppMgr.exe with Setup.ini and
 * runs Clean.bat; 1 installs with SetupNet.ini and runs CleanNet.bat; 2 deletes
 * SetupAssembler.exe. Each step waits for its child process before the next starts, and any
 * exception ends the process with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Com.Beltetro.RD.TotalInput
{
	class SetupAssembler
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// A missing argument or a string without "~" throws here and is swallowed by the
				// catch, so the helper exits silently with exit code 1.
				string sArg=args[0];
				string[] sArr;
				// For "C:\Setup\~0" the prefix is "C:\Setup\" and the mode is "0"; file names are
				// appended to the prefix directly, so it needs a trailing separator.
				sArr=sArg.Split('~');
				if(sArr[1]=="0")
				{
					// Config.ini holds XML, written in the system's default ANSI code page.
					XmlTextWriter xmlWriter=new XmlTextWriter(sArr[0]+"Config.ini",System.Text.Encoding.Default);
					xmlWriter.Formatting=Formatting.Indented;
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("NetInfo");
					xmlWriter.WriteElementString("SERVERPORT","6606");
					xmlWriter.WriteElementString("SERVERNAME",SystemInformation.ComputerName);
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					xmlWriter.Close();

					Process cabBuilder=new Process();
					// Without cabwiz.exe, mode 0 ends after writing Config.ini, with no install or
					// cleanup.
					if(File.Exists(sArr[0]+"cabwiz.exe"))
					{
						cabBuilder.StartInfo.FileName=sArr[0]+"cabwiz.exe";
						cabBuilder.StartInfo.Arguments="\""+sArr[0]+"TotalInput_PPC.inf\"  /dest \""+sArr[0]+"\"  /cpu ARMV4 ARM SH3 MIPS X86 WCE420X86";
						cabBuilder.Start();
						cabBuilder.WaitForExit();
						// The throw skips install and cleanup and lands in the catch.
						if(cabBuilder.ExitCode!=0) throw new Exception("cabwiz.exe failed");
						Process installer=new Process();
						// The installer's exit code is not checked, so cleanup runs whatever it
						// returns.
						installer.StartInfo.FileName="CEAppMgr.exe";
						installer.StartInfo.Arguments="\""+sArr[0]+"Setup.ini\"";
						installer.Start();
						installer.WaitForExit();
						Process cleaner=new Process();
						cleaner.StartInfo.FileName=sArr[0]+"Clean.bat";
						cleaner.StartInfo.Arguments="\""+sArr[0]+"\"";
						cleaner.Start();
						cleaner.WaitForExit();
						// The batch file is deleted only after it has exited.
						File.Delete(sArr[0]+"Clean.bat");
					}
				}

				if(sArr[1]=="1")
				{
					Process installer=new Process();
					installer.StartInfo.FileName="CEAppMgr.exe";
					installer.StartInfo.Arguments="\""+sArr[0]+"SetupNet.ini\"";
					installer.Start();
					installer.WaitForExit();
					Process cleaner=new Process();
					cleaner.StartInfo.FileName=sArr[0]+"CleanNet.bat";
					cleaner.StartInfo.Arguments="\""+sArr[0]+"\"";
					cleaner.Start();
					cleaner.WaitForExit();
					File.Delete(sArr[0]+"CleanNet.bat");
				}

				if(sArr[1]=="2")
				{
					// Deleting the running executable from itself fails on Windows; the error is
					// reported with exit code 1.
					File.Delete(sArr[0]+"SetupAssembler.exe");
				}
			}
			catch
			{
				Environment.ExitCode=1;
			}
		}
	}
}
