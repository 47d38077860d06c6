// Stand-in for cpusn.exe, the agent's processor tool in cache\: writes cpusn.dat beside itself
// (<processors><cpu level1 psn core-count max-core logical-count max-logical/>...<summary cpu-count
// logical-count max-logical/></processors>) from the Win32_Processor objects of ..\machine.xml.
using System;
using System.IO;
using System.Xml;

class CpuSn
{
	static void Main()
	{
		// its own folder; started as "...\\cache\\cpusn.exe" under Mono, so the path may hold backslashes
		string dir = Path.GetDirectoryName(typeof(CpuSn).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
		XmlDocument machine = new XmlDocument();
		machine.Load(Path.Combine(Path.Combine(dir, ".."), "machine.xml"));

		XmlDocument doc = new XmlDocument();
		XmlElement processors = doc.CreateElement("processors");
		doc.AppendChild(processors);
		int count = 0, logical = 0;
		foreach( XmlElement obj in machine.SelectNodes("/machine/class[@name='Win32_Processor']/object") )
		{
			XmlElement cpu = doc.CreateElement("cpu");
			cpu.SetAttribute("level1", obj.GetAttribute("ProcessorId"));
			cpu.SetAttribute("psn", obj.GetAttribute("SerialNumber"));
			cpu.SetAttribute("core-count", obj.GetAttribute("NumberOfCores"));
			cpu.SetAttribute("max-core", obj.GetAttribute("NumberOfCores"));
			cpu.SetAttribute("logical-count", obj.GetAttribute("NumberOfLogicalProcessors"));
			cpu.SetAttribute("max-logical", obj.GetAttribute("NumberOfLogicalProcessors"));
			processors.AppendChild(cpu);
			count++;
			logical += int.Parse(obj.GetAttribute("NumberOfLogicalProcessors"));
		}
		XmlElement summary = doc.CreateElement("summary");
		summary.SetAttribute("cpu-count", count.ToString());
		summary.SetAttribute("logical-count", logical.ToString());
		summary.SetAttribute("max-logical", logical.ToString());
		processors.AppendChild(summary);
		doc.Save(Path.Combine(dir, "cpusn.dat"));
	}
}
