/*
 * Defines two static lookup tables of TParams keyed by upper-case parameter codes. Each entry's
 * Name is the lower-case form of its key, and Mediascope depends on this when it upper-cases Name
 * to find a required key in the caller's dictionary. Both are mutable public fields shared by
 * reference, so an edit to an entry reaches every reader.
 */
using System.Collections.Generic;

namespace TelvoZo
{
	public static class Data
	{
		/// <summary>
		/// Twelve entries, eight of them required: CID, TYP, TMS, IDC, IDLC, VER, TYPE and FTS. Six
		/// carry a MaxLength (CID 50, TMS 100, HID 36, IDLC 256, URLC 512, MEDIA 128), and only
		/// URLC and MEDIA are escaped. Unlike APPS_PARAMS, this table makes TMS and VER required.
		/// </summary>
		public static Dictionary<string, TParams> WEB_PARAMS = new Dictionary<string, TParams>
		{
			{
				"CID",
				new TParams
				{
					Name = "cid",
					Required = true,
					Value = "",
					MaxLength = 50,
					Encode = false
				}
			},
			{
				"TYP",
				new TParams
				{
					Name = "typ",
					Required = true,
					Value = ""
				}
			},
			{
				"TMS",
				new TParams
				{
					Name = "tms",
					Required = true,
					Value = "",
					MaxLength = 100,
					Encode = false
				}
			},
			{
				"HID",
				new TParams
				{
					Name = "hid",
					Required = false,
					Value = "",
					MaxLength = 36,
					Encode = false
				}
			},
			{
				"IDC",
				new TParams
				{
					Name = "idc",
					Required = true,
					Value = ""
				}
			},
			{
				"IDLC",
				new TParams
				{
					Name = "idlc",
					Required = true,
					Value = "",
					MaxLength = 256,
					Encode = false
				}
			},
			{
				"URLC",
				new TParams
				{
					Name = "urlc",
					Required = false,
					Value = "",
					MaxLength = 512,
					Encode = true
				}
			},
			{
				"VER",
				new TParams
				{
					Name = "ver",
					Required = true,
					Value = ""
				}
			},
			{
				"MEDIA",
				new TParams
				{
					Name = "media",
					Required = false,
					Value = "",
					MaxLength = 128,
					Encode = true
				}
			},
			{
				"TYPE",
				new TParams
				{
					Name = "type",
					Required = true,
					Value = ""
				}
			},
			{
				"VIEW",
				new TParams
				{
					Name = "view",
					Required = false,
					Value = ""
				}
			},
			{
				"FTS",
				new TParams
				{
					Name = "fts",
					Required = true,
					Value = ""
				}
			}
		};

		/// <summary>
		/// Twenty-three entries, read by Mediascope. Fourteen are required: CID, TYP, UIDC, UID,
		/// APPN, APPV, OS, IDC, IDLC, TYPE, FTS, DVID, DVT and DVI; TMS and VER are optional here.
		/// Six values are URL-escaped: APPN, OS, URLC, MEDIA, DVN and DVM. Limits beyond the keys
		/// shared with WEB_PARAMS are UID 64, APPN 256, APPV 11, OS 50, DVT 256, and DVN and DVM 50
		/// each.
		/// </summary>
		public static Dictionary<string, TParams> APPS_PARAMS = new Dictionary<string, TParams>
		{
			{
				"CID",
				new TParams
				{
					Name = "cid",
					Required = true,
					Value = "",
					MaxLength = 50,
					Encode = false
				}
			},
			{
				"TYP",
				new TParams
				{
					Name = "typ",
					Required = true,
					Value = ""
				}
			},
			{
				"TMS",
				new TParams
				{
					Name = "tms",
					Required = false,
					Value = "",
					MaxLength = 100,
					Encode = false
				}
			},
			{
				"UIDC",
				new TParams
				{
					Name = "uidc",
					Required = true,
					Value = ""
				}
			},
			{
				"UIDT",
				new TParams
				{
					Name = "uidt",
					Required = false,
					Value = ""
				}
			},
			{
				"UID",
				new TParams
				{
					Name = "uid",
					Required = true,
					Value = "",
					MaxLength = 64,
					Encode = false
				}
			},
			{
				"HID",
				new TParams
				{
					Name = "hid",
					Required = false,
					Value = "",
					MaxLength = 36,
					Encode = false
				}
			},
			{
				"APPN",
				new TParams
				{
					Name = "appn",
					Required = true,
					Value = "",
					MaxLength = 256,
					Encode = true
				}
			},
			{
				"APPV",
				new TParams
				{
					Name = "appv",
					Required = true,
					Value = "",
					MaxLength = 11,
					Encode = false
				}
			},
			{
				"OS",
				new TParams
				{
					Name = "os",
					Required = true,
					Value = "",
					MaxLength = 50,
					Encode = true
				}
			},
			{
				"IDC",
				new TParams
				{
					Name = "idc",
					Required = true,
					Value = ""
				}
			},
			{
				"IDLC",
				new TParams
				{
					Name = "idlc",
					Required = true,
					Value = "",
					MaxLength = 256,
					Encode = false
				}
			},
			{
				"URLC",
				new TParams
				{
					Name = "urlc",
					Required = false,
					Value = "",
					MaxLength = 512,
					Encode = true
				}
			},
			{
				"VER",
				new TParams
				{
					Name = "ver",
					Required = false,
					Value = ""
				}
			},
			{
				"MEDIA",
				new TParams
				{
					Name = "media",
					Required = false,
					Value = "",
					MaxLength = 128,
					Encode = true
				}
			},
			{
				"TYPE",
				new TParams
				{
					Name = "type",
					Required = true,
					Value = ""
				}
			},
			{
				"VIEW",
				new TParams
				{
					Name = "view",
					Required = false,
					Value = ""
				}
			},
			{
				"FTS",
				new TParams
				{
					Name = "fts",
					Required = true,
					Value = ""
				}
			},
			{
				"DVID",
				new TParams
				{
					Name = "dvid",
					Required = true,
					Value = ""
				}
			},
			{
				"DVT",
				new TParams
				{
					Name = "dvt",
					Required = true,
					Value = "",
					MaxLength = 256,
					Encode = false
				}
			},
			{
				"DVI",
				new TParams
				{
					Name = "dvi",
					Required = true,
					Value = ""
				}
			},
			{
				"DVN",
				new TParams
				{
					Name = "dvn",
					Required = false,
					Value = "",
					MaxLength = 50,
					Encode = true
				}
			},
			{
				"DVM",
				new TParams
				{
					Name = "dvm",
					Required = false,
					Value = "",
					MaxLength = 50,
					Encode = true
				}
			}
		};
	}
}
