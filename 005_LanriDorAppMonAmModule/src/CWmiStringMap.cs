/*
 * Translates numeric codes for device, memory, processor, disk and operating-system properties
 * into display text, using one process-wide string table keyed as "group.code"; for example,
 * "drivetype.3" gives "Local Disk". Lookup is the only public entry point. Under the table's
 * SyncRoot lock it fills the table on demand through InitTable, restarts a one-shot idle timer and
 * reads the entry. If ten hours pass with no lookup, the timer runs StringTableTimeout, which
 * empties the table under the same lock, and the next lookup rebuilds it. All state is static and
 * shared by every caller in the process.
 */
using System;
using System.Collections;
using System.Threading;
using System.Management;

namespace LanriDor.AppMon.AmModule {
	/// <summary>
	/// Holds only static members and is sealed, so callers use it through CWmiStringMap.Lookup and
	/// never need an instance. The table's lifetime is managed entirely inside the class: it is
	/// built when a lookup finds it empty and cleared when the idle timer fires.
	/// </summary>
	public sealed class CWmiStringMap {
		/// <summary>
		/// Maps each lowercase key, either a bare group name such as "ostype" or a group name plus
		/// "." plus a decimal code such as "ostype.18", to its display string. Its SyncRoot is the
		/// single lock that Lookup, StringTableTimeout and InitTable all take, so filling, reading
		/// and clearing never overlap.
		/// </summary>
		private static Hashtable StringTable = new Hashtable();
		/// <summary>
		/// Created with both due time and period set to Timeout.Infinite, so it stays idle until
		/// the first Lookup arms it. It passes a null state object, which StringTableTimeout
		/// ignores.
		/// </summary>
		private static Timer StringTableTimer = new Timer(
			new TimerCallback(StringTableTimeout), null,
			Timeout.Infinite, Timeout.Infinite);

		/// <summary>
		/// Returns the display text stored under the exact key, after making sure the table is
		/// filled. Keys are compared case-sensitively by the Hashtable's default comparer, and
		/// every stored key is lowercase, so "OsType.18" returns null where "ostype.18" returns
		/// "WINNT". A well-formed key for a code that was never added, such as "family.22", also
		/// returns null. A bare group name such as "chemistry" returns an empty string, which lets
		/// a caller tell a known group from an unknown one.
		/// </summary>
		public static string Lookup(string key) {
			// An empty table means either the first call or a table cleared by the idle timeout.
			// Either way it is rebuilt before the read below. The lock keeps a caller from reading
			// a table that another thread is still filling.
			lock (StringTable.SyncRoot) {
				if (StringTable.Count == 0) {
					// InitTable takes the same SyncRoot lock again while this thread already holds
					// it. Monitor locks are reentrant, so the nested lock succeeds at once instead
					// of deadlocking.
					InitTable();
				}
				// We will reset the timer any time this lookup table is accessed.
				StringTableTimer.Change(36000000, Timeout.Infinite);
				// The Hashtable indexer returns null for an absent key, and casting null to string
				// keeps it null, so a missing code does not throw here. A null key makes the
				// Hashtable throw ArgumentNullException.
				return (string)StringTable[key];
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread when the idle timer expires, and its state argument is
		/// unused. Taking the lock means a Lookup that is filling or reading the table either
		/// finishes before the clear or waits until the clear is done.
		/// </summary>
		private static void StringTableTimeout(Object state) {
			lock (StringTable.SyncRoot) {
				// The timer is not re-armed here. After this runs, nothing fires again until the
				// next Lookup sees a count of zero, rebuilds the table and restarts the ten-hour
				// countdown.
				StringTable.Clear();
			}
		}

		/// <summary>
		/// Adds every group with Hashtable.Add, which throws ArgumentException on a duplicate key.
		/// That is why both count checks must pass before any entry is added: if an already-filled
		/// table were filled again, the very first Add would throw. Each group follows the same
		/// pattern: the bare group name maps to an empty string, then str gains a trailing "." and
		/// each code is appended to it.
		/// </summary>
		private static void InitTable() {
			// An unlocked early exit that reads Count without the lock. It only decides whether to
			// skip the work, and the locked recheck below makes the final decision.
			if (StringTable.Count > 0) {
				return;
			}
			string str;
			lock (StringTable.SyncRoot) {
				// Rechecks under the lock, because another thread may have filled the table
				// between the unlocked check and acquiring the lock. When InitTable is called from
				// Lookup, the count was already seen as zero under this same lock, so this check
				// passes and the fill goes ahead.
				if (StringTable.Count > 0) {
					return;
				}
				#region DeviceInterface
				// Reusing str as the prefix means each key below is built by concatenation; for
				// example, after str becomes "deviceinterface." the entry for "162" is stored
				// under "deviceinterface.162" with the value "USB".
				str = "deviceinterface";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Serial");
				StringTable.Add(str + "4", "PS/2");
				StringTable.Add(str + "5", "Infrared");
				StringTable.Add(str + "6", "HP-HIL");
				StringTable.Add(str + "7", "Bus mouse");
				StringTable.Add(str + "8", "ADB (Apple Desktop Bus)");
				// Codes jump from 8 to 160 in this group, so a lookup of any code from 9 through
				// 159, such as "deviceinterface.9", returns null.
				StringTable.Add(str + "160", "Bus mouse DB-9");
				StringTable.Add(str + "161", "Bus mouse micro-DIN");
				StringTable.Add(str + "162", "USB");
				#endregion
				#region PointingType
				// Codes run without gaps from 1 to 9, with 1 meaning "Other" and 2 meaning
				// "Unknown". Many of the groups below use the same convention.
				str = "pointingtype";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Mouse");
				StringTable.Add(str + "4", "Track Ball");
				StringTable.Add(str + "5", "Track Point");
				StringTable.Add(str + "6", "Glide Point");
				StringTable.Add(str + "7", "Touch Pad");
				StringTable.Add(str + "8", "Touch Screen");
				StringTable.Add(str + "9", "Mouse - Optical Sensor");
				#endregion
				#region ProtocolSupported
				// Codes run from 1 to 47 with no gaps. Values are returned exactly as stored,
				// including the trailing spaces on a few of them, such as code 17.
				str = "protocolsupported";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "EISA");
				StringTable.Add(str + "4", "ISA");
				StringTable.Add(str + "5", "PCI");
				StringTable.Add(str + "6", "ATA/ATAPI");
				StringTable.Add(str + "7", "Flexible Diskette");
				StringTable.Add(str + "8", "1496");
				StringTable.Add(str + "9", "SCSI Parallel Interface");
				StringTable.Add(str + "10", "SCSI Fibre Channel Protocol");
				StringTable.Add(str + "11", "SCSI Serial Bus Protocol");
				StringTable.Add(str + "12", "SCSI Serial Bus Protocol-2 (1394)");
				StringTable.Add(str + "13", "SCSI Serial Storage Architecture");
				StringTable.Add(str + "14", "VESA");
				StringTable.Add(str + "15", "PCMCIA");
				StringTable.Add(str + "16", "Universal Serial Bus");
				StringTable.Add(str + "17", "Parallel Protocol ");
				StringTable.Add(str + "18", "ESCON");
				StringTable.Add(str + "19", "Diagnostic ");
				StringTable.Add(str + "20", "I2C");
				StringTable.Add(str + "21", "Power");
				StringTable.Add(str + "22", "HIPPI");
				StringTable.Add(str + "23", "MultiBus");
				StringTable.Add(str + "24", "VME ");
				StringTable.Add(str + "25", "IPI");
				StringTable.Add(str + "26", "IEEE-488");
				StringTable.Add(str + "27", "RS232");
				StringTable.Add(str + "28", "IEEE 802.3 10BASE5");
				StringTable.Add(str + "29", "IEEE 802.3 10BASE2");
				StringTable.Add(str + "30", "IEEE 802.3 1BASES");
				StringTable.Add(str + "31", "IEEE 802.3 10BROAD36");
				StringTable.Add(str + "32", "IEEE 802.3 100BASEVG");
				StringTable.Add(str + "33", "IEEE 802.5 Token-Ring");
				StringTable.Add(str + "34", "ANSI X3T9.5 FDDI");
				StringTable.Add(str + "35", "MCA");
				StringTable.Add(str + "36", "ESDI");
				StringTable.Add(str + "37", "IDE");
				StringTable.Add(str + "38", "CMD");
				StringTable.Add(str + "39", "ST506");
				StringTable.Add(str + "40", "DSSI");
				StringTable.Add(str + "41", "QIC2");
				StringTable.Add(str + "42", "Enhanced ATA/IDE");
				StringTable.Add(str + "43", "AGP");
				StringTable.Add(str + "44", "TWIRP (two-way infrared)");
				StringTable.Add(str + "45", "FIR (fast infrared)");
				StringTable.Add(str + "46", "SIR (serial infrared)");
				StringTable.Add(str + "47", "IrBus");
				#endregion
				#region StatusInfo
				// A short group with codes 1 through 5; any larger code returns null.
				str = "statusinfo";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Enabled");
				StringTable.Add(str + "4", "Disabled");
				StringTable.Add(str + "5", "Not Applicable");
				#endregion
				#region Chemistry
				str = "chemistry";
				StringTable.Add(str, "");
				str += ".";
				// Unlike most groups, every value in this group ends with a period, so a caller
				// that joins or compares the text gets "Other." rather than "Other".
				StringTable.Add(str + "1", "Other.");
				StringTable.Add(str + "2", "Unknown.");
				StringTable.Add(str + "3", "Lead acid.");
				StringTable.Add(str + "4", "Nickel cadmium.");
				StringTable.Add(str + "5", "Nickel metal hydride.");
				StringTable.Add(str + "6", "Lithium ion.");
				StringTable.Add(str + "7", "Zinc air.");
				StringTable.Add(str + "8", "Lithium polymer.");
				#endregion
				#region ChassisTypes
				str = "chassistypes";
				StringTable.Add(str, "");
				str += ".";
				// Values in this group also end with a period. Codes run from 1 to 24 with no
				// gaps.
				StringTable.Add(str + "1", "Other.");
				StringTable.Add(str + "2", "Unknown.");
				StringTable.Add(str + "3", "Desktop.");
				StringTable.Add(str + "4", "Low-profile desktop.");
				StringTable.Add(str + "5", "Pizza box.");
				StringTable.Add(str + "6", "Mini tower.");
				StringTable.Add(str + "7", "Tower.");
				StringTable.Add(str + "8", "Portable.");
				StringTable.Add(str + "9", "Laptop.");
				StringTable.Add(str + "10", "Notebook.");
				StringTable.Add(str + "11", "Hand-held.");
				StringTable.Add(str + "12", "Docking station.");
				StringTable.Add(str + "13", "All-in-one.");
				StringTable.Add(str + "14", "Subnotebook.");
				StringTable.Add(str + "15", "Space-saving.");
				StringTable.Add(str + "16", "Lunch box.");
				StringTable.Add(str + "17", "Main system chassis.");
				StringTable.Add(str + "18", "Expansion chassis.");
				StringTable.Add(str + "19", "Subchassis.");
				StringTable.Add(str + "20", "Bus-expansion chassis.");
				StringTable.Add(str + "21", "Peripheral chassis.");
				StringTable.Add(str + "22", "Storage chassis.");
				StringTable.Add(str + "23", "Rack-mount chassis.");
				StringTable.Add(str + "24", "Sealed-case computer.");
				#endregion
				#region Availability
				// Codes run from 1 to 21 with no gaps; code 0 has no entry and returns null.
				str = "availability";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Running/Full Power");
				StringTable.Add(str + "4", "Warning");
				StringTable.Add(str + "5", "In Test");
				StringTable.Add(str + "6", "Not Applicable");
				StringTable.Add(str + "7", "Power Off");
				StringTable.Add(str + "8", "Off Line");
				StringTable.Add(str + "9", "Off Duty");
				StringTable.Add(str + "10", "Degraded");
				StringTable.Add(str + "11", "Not Installed");
				StringTable.Add(str + "12", "Install Error");
				StringTable.Add(str + "13", "Power Save - Unknown");
				StringTable.Add(str + "14", "Power Save - Low Power Mode");
				StringTable.Add(str + "15", "Power Save - Standby");
				StringTable.Add(str + "16", "Power Cycle");
				StringTable.Add(str + "17", "Power Save - Warning");
				StringTable.Add(str + "18", "Paused");
				StringTable.Add(str + "19", "Not Ready");
				StringTable.Add(str + "20", "Not Configured");
				StringTable.Add(str + "21", "Quiesced");
				#endregion
				#region FormFactor
				str = "formfactor";
				StringTable.Add(str, "");
				str += ".";
				// This group starts at code 0, which is stored as "Unknown", while code 1 is
				// "Other" and no code is stored as "Unknown" at 2. That order differs from the
				// groups starting at 1.
				StringTable.Add(str + "0", "Unknown");
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "SIP");
				StringTable.Add(str + "3", "DIP");
				StringTable.Add(str + "4", "ZIP");
				StringTable.Add(str + "5", "SOJ");
				StringTable.Add(str + "6", "Proprietary");
				StringTable.Add(str + "7", "SIMM");
				StringTable.Add(str + "8", "DIMM");
				StringTable.Add(str + "9", "TSOP");
				StringTable.Add(str + "10", "PGA");
				StringTable.Add(str + "11", "RIMM");
				StringTable.Add(str + "12", "SODIMM");
				StringTable.Add(str + "13", "SRIMM");
				StringTable.Add(str + "14", "SMD");
				StringTable.Add(str + "15", "SSMP");
				StringTable.Add(str + "16", "QFP");
				StringTable.Add(str + "17", "TQFP");
				StringTable.Add(str + "18", "SOIC");
				StringTable.Add(str + "19", "LCC");
				StringTable.Add(str + "20", "PLCC");
				StringTable.Add(str + "21", "BGA");
				StringTable.Add(str + "22", "FPBGA");
				StringTable.Add(str + "23", "LGA");
				#endregion
				#region MemoryType
				str = "memorytype";
				StringTable.Add(str, "");
				str += ".";
				// Like formfactor, this group uses 0 for "Unknown" and 1 for "Other", with codes
				// continuing up to 20.
				StringTable.Add(str + "0", "Unknown");
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "DRAM");
				StringTable.Add(str + "3", "Synchronous DRAM");
				StringTable.Add(str + "4", "Cache DRAM");
				StringTable.Add(str + "5", "EDO");
				StringTable.Add(str + "6", "EDRAM");
				StringTable.Add(str + "7", "VRAM");
				StringTable.Add(str + "8", "SRAM");
				StringTable.Add(str + "9", "RAM");
				StringTable.Add(str + "10", "ROM");
				StringTable.Add(str + "11", "Flash");
				StringTable.Add(str + "12", "EEPROM");
				StringTable.Add(str + "13", "FEPROM");
				StringTable.Add(str + "14", "EPROM");
				StringTable.Add(str + "15", "CDRAM");
				StringTable.Add(str + "16", "3DRAM");
				StringTable.Add(str + "17", "SDRAM");
				StringTable.Add(str + "18", "SGRAM");
				StringTable.Add(str + "19", "RDRAM");
				StringTable.Add(str + "20", "DDR");
				#endregion
				#region TypeDetail
				str = "typedetail";
				StringTable.Add(str, "");
				str += ".";
				// Keys here are single powers of two, from 1 to 4096. A value made of several of
				// them added together has no entry; for example, "typedetail.12" (8 plus 4)
				// returns null, so a caller that needs each part must look up each power of two on
				// its own.
				StringTable.Add(str + "1", "Reserved");
				StringTable.Add(str + "2", "Other");
				StringTable.Add(str + "4", "Unknown");
				StringTable.Add(str + "8", "Fast-paged");
				StringTable.Add(str + "16", "Static column");
				StringTable.Add(str + "32", "Pseudo-static");
				StringTable.Add(str + "64", "RAMBUS");
				StringTable.Add(str + "128", "Synchronous");
				StringTable.Add(str + "256", "CMOS");
				StringTable.Add(str + "512", "EDO");
				StringTable.Add(str + "1024", "Window DRAM");
				StringTable.Add(str + "2048", "Cache DRAM");
				StringTable.Add(str + "4096", "Non-volatile");
				#endregion
				#region DriveType
				str = "drivetype";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 0 to 6, so 0 maps to "Unknown" instead of null.
				StringTable.Add(str + "0", "Unknown");
				StringTable.Add(str + "1", "No Root Directory");
				StringTable.Add(str + "2", "Removable Disk");
				StringTable.Add(str + "3", "Local Disk");
				StringTable.Add(str + "4", "Network Drive");
				StringTable.Add(str + "5", "Compact Disc");
				StringTable.Add(str + "6", "RAM Disk");
				#endregion
				#region MediaType
				str = "mediatype";
				StringTable.Add(str, "");
				str += ".";
				// Code 0 maps to the text "Format is unknown", and codes run without gaps up to
				// 22.
				StringTable.Add(str + "0", "Format is unknown");
				StringTable.Add(str + "1", "51/4-Inch Floppy Disk - 1.2Mb - 512 bytes/sector");
				StringTable.Add(str + "2", "31/2-Inch Floppy Disk - 1.44Mb -512 bytes/sector");
				StringTable.Add(str + "3", "31/2-Inch Floppy Disk - 2.88Mb - 512 bytes/sector");
				StringTable.Add(str + "4", "31/2-Inch Floppy Disk - 20.8Mb - 512 bytes/sector");
				StringTable.Add(str + "5", "31/2-Inch Floppy Disk - 720Kb - 512 bytes/sector");
				StringTable.Add(str + "6", "51/4-Inch Floppy Disk - 360Kb - 512 bytes/sector");
				StringTable.Add(str + "7", "51/4-Inch Floppy Disk - 320Kb - 512 bytes/sector");
				StringTable.Add(str + "8", "51/4-Inch Floppy Disk - 320Kb - 1024 bytes/sector");
				StringTable.Add(str + "9", "51/4-Inch Floppy Disk - 180Kb - 512 bytes/sector");
				StringTable.Add(str + "10", "51/4-Inch Floppy Disk - 160Kb - 512 bytes/sector");
				StringTable.Add(str + "11", "Removable media other than floppy");
				StringTable.Add(str + "12", "Fixed hard disk media");
				StringTable.Add(str + "13", "31/2-Inch Floppy Disk - 120Mb - 512 bytes/sector");
				StringTable.Add(str + "14", "31/2-Inch Floppy Disk - 640Kb - 512 bytes/sector");
				StringTable.Add(str + "15", "51/4-Inch Floppy Disk - 640Kb - 512 bytes/sector");
				StringTable.Add(str + "16", "51/4-Inch Floppy Disk - 720Kb - 512 bytes/sector");
				StringTable.Add(str + "17", "31/2-Inch Floppy Disk - 1.2Mb - 512 bytes/sector");
				StringTable.Add(str + "18", "31/2-Inch Floppy Disk - 1.23Mb - 1024 bytes/sector");
				StringTable.Add(str + "19", "51/4-Inch Floppy Disk - 1.23Mb - 1024 bytes/sector");
				StringTable.Add(str + "20", "31/2-Inch Floppy Disk - 128Mb - 512 bytes/sector");
				StringTable.Add(str + "21", "31/2-Inch Floppy Disk - 230Mb - 512 bytes/sector");
				StringTable.Add(str + "22", "8-Inch Floppy Disk - 256Kb - 128 bytes/sector");
				#endregion
				#region OsType
				str = "ostype";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 0 to 57 with no gaps; for example, "ostype.18" returns "WINNT".
				StringTable.Add(str + "0", "Unknown");
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "MACOS");
				StringTable.Add(str + "3", "ATTUNIX");
				StringTable.Add(str + "4", "DGUX");
				StringTable.Add(str + "5", "DECNT");
				StringTable.Add(str + "6", "Digital Unix");
				StringTable.Add(str + "7", "OpenVMS");
				StringTable.Add(str + "8", "HPUX");
				StringTable.Add(str + "9", "AIX");
				StringTable.Add(str + "10", "MVS");
				StringTable.Add(str + "11", "OS400");
				StringTable.Add(str + "12", "OS/2");
				StringTable.Add(str + "13", "JavaVM");
				StringTable.Add(str + "14", "MSDOS");
				StringTable.Add(str + "15", "WIN3x");
				StringTable.Add(str + "16", "WIN95");
				StringTable.Add(str + "17", "WIN98");
				StringTable.Add(str + "18", "WINNT");
				StringTable.Add(str + "19", "WINCE");
				StringTable.Add(str + "20", "NCR3000");
				StringTable.Add(str + "21", "NetWare");
				StringTable.Add(str + "22", "OSF");
				StringTable.Add(str + "23", "DC/OS");
				StringTable.Add(str + "24", "Reliant UNIX");
				StringTable.Add(str + "25", "SCO UnixWare");
				StringTable.Add(str + "26", "SCO OpenServer");
				StringTable.Add(str + "27", "Sequent");
				StringTable.Add(str + "28", "IRIX");
				StringTable.Add(str + "29", "Solaris");
				StringTable.Add(str + "30", "SunOS");
				StringTable.Add(str + "31", "U6000");
				StringTable.Add(str + "32", "ASERIES");
				StringTable.Add(str + "33", "TandemNSK");
				StringTable.Add(str + "34", "TandemNT");
				StringTable.Add(str + "35", "BS2000");
				StringTable.Add(str + "36", "LINUX");
				StringTable.Add(str + "37", "Lynx");
				StringTable.Add(str + "38", "XENIX");
				StringTable.Add(str + "39", "VM/ESA");
				StringTable.Add(str + "40", "Interactive UNIX");
				StringTable.Add(str + "41", "BSDUNIX");
				StringTable.Add(str + "42", "FreeBSD");
				StringTable.Add(str + "43", "NetBSD");
				StringTable.Add(str + "44", "GNU Hurd");
				StringTable.Add(str + "45", "OS9");
				StringTable.Add(str + "46", "MACH Kernel");
				StringTable.Add(str + "47", "Inferno");
				StringTable.Add(str + "48", "QNX");
				StringTable.Add(str + "49", "EPOC");
				StringTable.Add(str + "50", "IxWorks");
				StringTable.Add(str + "51", "VxWorks");
				StringTable.Add(str + "52", "MiNT");
				StringTable.Add(str + "53", "BeOS");
				StringTable.Add(str + "54", "HP MPE");
				StringTable.Add(str + "55", "NextStep");
				StringTable.Add(str + "56", "PalmPilot");
				StringTable.Add(str + "57", "Rhapsody");
				#endregion
				#region ProductType
				str = "producttype";
				StringTable.Add(str, "");
				str += ".";
				// This group has only codes 1 to 3 and no "Other" or "Unknown" entry, so codes 0
				// and 4 both return null.
				StringTable.Add(str + "1", "Work Station");
				StringTable.Add(str + "2", "Domain Controller");
				StringTable.Add(str + "3", "Server");
				#endregion
				#region UpgradeMethod
				str = "upgrademethod";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 1 to 12 with no gaps, using the 1 and 2 convention for "Other"
				// and "Unknown".
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Daughter Board");
				StringTable.Add(str + "4", "ZIF Socket");
				StringTable.Add(str + "5", "Replacement/Piggy Back");
				StringTable.Add(str + "6", "None");
				StringTable.Add(str + "7", "LIF Socket");
				StringTable.Add(str + "8", "Slot 1");
				StringTable.Add(str + "9", "Slot 2");
				StringTable.Add(str + "10", "370 Pin Socket");
				StringTable.Add(str + "11", "Slot A");
				StringTable.Add(str + "12", "Slot M");
				#endregion
				#region Family
				// This is the largest group, and its codes have many gaps; for example, 20 to 23
				// and 40 to 47 are absent and return null. Values include non-ASCII symbols, which
				// are returned unchanged.
				str = "family";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "8086");
				StringTable.Add(str + "4", "80286");
				StringTable.Add(str + "5", "80386");
				StringTable.Add(str + "6", "80486");
				StringTable.Add(str + "7", "8087");
				StringTable.Add(str + "8", "80287");
				StringTable.Add(str + "9", "80387");
				StringTable.Add(str + "10", "80487");
				StringTable.Add(str + "11", "Pentium® brand");
				StringTable.Add(str + "12", "Pentium® Pro");
				StringTable.Add(str + "13", "Pentium® II");
				StringTable.Add(str + "14", "Pentium® processor with MMX technology");
				StringTable.Add(str + "15", "Celeron™");
				StringTable.Add(str + "16", "Pentium® II Xeon");
				StringTable.Add(str + "17", "Pentium® III");
				StringTable.Add(str + "18", "M1 Family");
				StringTable.Add(str + "19", "M2 Family");
				// Codes jump from 19 to 24 here, so "family.20" through "family.23" return null.
				StringTable.Add(str + "24", "K5 Family");
				StringTable.Add(str + "25", "K6 Family");
				StringTable.Add(str + "26", "K6-2");
				StringTable.Add(str + "27", "K6-3");
				StringTable.Add(str + "28", "AMD Athlon™ Processor Family");
				StringTable.Add(str + "29", "AMD® Duron™ Processor");
				StringTable.Add(str + "30", "AMD2900 Family");
				StringTable.Add(str + "31", "K6-2+");
				StringTable.Add(str + "32", "Power PC Family");
				StringTable.Add(str + "33", "Power PC 601");
				StringTable.Add(str + "34", "Power PC 603");
				StringTable.Add(str + "35", "Power PC 603+");
				StringTable.Add(str + "36", "Power PC 604");
				StringTable.Add(str + "37", "Power PC 620");
				StringTable.Add(str + "38", "Power PC X704");
				StringTable.Add(str + "39", "Power PC 750");
				StringTable.Add(str + "48", "Alpha Family");
				StringTable.Add(str + "49", "Alpha 21064");
				StringTable.Add(str + "50", "Alpha 21066");
				StringTable.Add(str + "51", "Alpha 21164");
				StringTable.Add(str + "52", "Alpha 21164PC");
				StringTable.Add(str + "53", "Alpha 21164a");
				StringTable.Add(str + "54", "Alpha 21264");
				StringTable.Add(str + "55", "Alpha 21364");
				StringTable.Add(str + "64", "MIPS Family");
				StringTable.Add(str + "65", "MIPS R4000");
				StringTable.Add(str + "66", "MIPS R4200");
				StringTable.Add(str + "67", "MIPS R4400");
				StringTable.Add(str + "68", "MIPS R4600");
				StringTable.Add(str + "69", "MIPS R10000");
				StringTable.Add(str + "80", "SPARC Family");
				StringTable.Add(str + "81", "SuperSPARC");
				StringTable.Add(str + "82", "microSPARC II");
				StringTable.Add(str + "83", "microSPARC IIep");
				StringTable.Add(str + "84", "UltraSPARC");
				StringTable.Add(str + "85", "UltraSPARC II");
				StringTable.Add(str + "86", "UltraSPARC IIi");
				StringTable.Add(str + "87", "UltraSPARC III");
				StringTable.Add(str + "88", "UltraSPARC IIIi");
				StringTable.Add(str + "96", "68040");
				StringTable.Add(str + "97", "68xxx Family");
				StringTable.Add(str + "98", "68000");
				StringTable.Add(str + "99", "68010");
				StringTable.Add(str + "100", "68020");
				StringTable.Add(str + "101", "68030");
				StringTable.Add(str + "112", "Hobbit Family");
				StringTable.Add(str + "120", "Crusoe™ TM5000 Family");
				StringTable.Add(str + "121", "Crusoe™ TM3000 Family");
				StringTable.Add(str + "128", "Weitek");
				StringTable.Add(str + "130", "Itanium™ Processor");
				StringTable.Add(str + "144", "PA-RISC Family");
				StringTable.Add(str + "145", "PA-RISC 8500");
				StringTable.Add(str + "146", "PA-RISC 8000");
				StringTable.Add(str + "147", "PA-RISC 7300LC");
				StringTable.Add(str + "148", "PA-RISC 7200");
				StringTable.Add(str + "149", "PA-RISC 7100LC");
				StringTable.Add(str + "150", "PA-RISC 7100");
				StringTable.Add(str + "160", "V30 Family");
				StringTable.Add(str + "176", "Pentium® III Xeon™");
				StringTable.Add(str + "177", "Pentium® III Processor with Intel® SpeedStep™ Technology");
				StringTable.Add(str + "178", "Pentium® 4");
				StringTable.Add(str + "179", "Intel® Xeon™");
				StringTable.Add(str + "180", "AS400 Family");
				StringTable.Add(str + "181", "Intel® Xeon™ processor MP");
				StringTable.Add(str + "182", "AMD AthlonXP™ Family");
				StringTable.Add(str + "183", "AMD AthlonMP™ Family");
				StringTable.Add(str + "184", "Intel® Itanium® 2");
				StringTable.Add(str + "185", "AMD Opteron™ Family");
				StringTable.Add(str + "190", "K7");
				StringTable.Add(str + "200", "IBM390 Family");
				StringTable.Add(str + "201", "G4");
				StringTable.Add(str + "202", "G5");
				StringTable.Add(str + "250", "i860");
				StringTable.Add(str + "251", "i960");
				StringTable.Add(str + "260", "SH-3");
				StringTable.Add(str + "261", "SH-4");
				StringTable.Add(str + "280", "ARM");
				StringTable.Add(str + "281", "StrongARM");
				StringTable.Add(str + "300", "6x86");
				StringTable.Add(str + "301", "MediaGX");
				StringTable.Add(str + "302", "MII");
				StringTable.Add(str + "320", "WinChip");
				StringTable.Add(str + "350", "DSP");
				// The highest code in this group is 500, and numbers are matched only as decimal
				// text, so "family.0500" would not match "family.500".
				StringTable.Add(str + "500", "Video Processor");
				#endregion
				#region DeviceType
				str = "devicetype";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 1 to 7 with no gaps.
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Video");
				StringTable.Add(str + "4", "SCSI Controller");
				StringTable.Add(str + "5", "Ethernet");
				StringTable.Add(str + "6", "Token Ring");
				StringTable.Add(str + "7", "Sound");
				#endregion
				#region Location
				str = "location";
				StringTable.Add(str, "");
				str += ".";
				// In this group 0 is "Internal" and 3 is "Unknown", which is the reverse of groups
				// that put "Unknown" at 0 or 2.
				StringTable.Add(str + "0", "Internal");
				StringTable.Add(str + "1", "External");
				StringTable.Add(str + "2", "Reserved");
				StringTable.Add(str + "3", "Unknown");
				#endregion
				#region Level
				str = "level";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 1 to 6, with 6 meaning "Not Applicable".
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Primary");
				StringTable.Add(str + "4", "Secondary");
				StringTable.Add(str + "5", "Tertiary");
				StringTable.Add(str + "6", "Not Applicable");
				#endregion
				#region VideoArchitecture
				str = "videoarchitecture";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "CGA");
				StringTable.Add(str + "4", "EGA");
				StringTable.Add(str + "5", "VGA");
				StringTable.Add(str + "6", "SVGA");
				StringTable.Add(str + "7", "MDA");
				StringTable.Add(str + "8", "HGC");
				StringTable.Add(str + "9", "MCGA");
				StringTable.Add(str + "10", "8514A");
				StringTable.Add(str + "11", "XGA");
				StringTable.Add(str + "12", "Linear Frame Buffer");
				// After code 12 the next entry is 160, so codes 13 through 159 return null.
				StringTable.Add(str + "160", "PC-98");
				#endregion
				#region VideoMemoryType
				str = "videomemorytype";
				StringTable.Add(str, "");
				str += ".";
				// Codes run from 1 to 13 with no gaps.
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "VRAM");
				StringTable.Add(str + "4", "DRAM");
				StringTable.Add(str + "5", "SRAM");
				StringTable.Add(str + "6", "WRAM");
				StringTable.Add(str + "7", "EDO RAM");
				StringTable.Add(str + "8", "Burst Synchronous DRAM");
				StringTable.Add(str + "9", "Pipelined Burst SRAM");
				StringTable.Add(str + "10", "CDRAM");
				StringTable.Add(str + "11", "3DRAM");
				StringTable.Add(str + "12", "SDRAM");
				StringTable.Add(str + "13", "SGRAM");
				#endregion
				#region ProcessorType
				// This is the last group added. Once it is done the lock is released, and the
				// count, now above zero, makes later calls skip the fill until the idle timer
				// clears the table.
				str = "processortype";
				StringTable.Add(str, "");
				str += ".";
				StringTable.Add(str + "1", "Other");
				StringTable.Add(str + "2", "Unknown");
				StringTable.Add(str + "3", "Central Processor");
				StringTable.Add(str + "4", "Math Processor");
				StringTable.Add(str + "5", "DSP Processor");
				StringTable.Add(str + "6", "Video Processor");
				#endregion				
			}
		}// InitTable()
	}
}
