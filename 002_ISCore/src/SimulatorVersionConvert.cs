/*
 * Maps numeric version codes to "V" labels and maps those labels to internal version strings, each
 * through a fixed switch.
 */
using System.Collections.Generic;

namespace IS.Core
{

  public static class SimulatorVersionConvert
  {
    /// <summary>
    /// The cast drops the fraction, so 37.9 gives "V11.0"; codes with no case, such as 31, are
    /// skipped and repeats collapse, so [38, 38.5, 31] yields ["V12.0"]; a null or empty input
    /// returns an empty list.
    /// </summary>
    public static List<string> ConvertVersionNumberToVersion(List<double> versionNumberList)
    {
      var versionList = new List<string>();

      if (versionNumberList != null && versionNumberList.Count > 0)
      {
        foreach (var versionNumber in versionNumberList)
        {
          var version = "";
          switch ((int) versionNumber)
          {
            case 38:
              version = "V12.0";
              break;
            case 37:
              version = "V11.0";
              break;
            case 36:
              version = "V10.0";
              break;
            case 35:
              version = "V9.0";
              break;
            case 34:
              version = "V8.8";
              break;
            case 32:
              version = "V8.6";
              break;
            case 30:
              version = "V8.4";
              break;
            case 29:
              version = "V8.3";
              break;
            case 28:
              version = "V8.2";
              break;
            case 27:
              version = "V8.0";
              break;
            case 25:
              version = "V7.3";
              break;
          }

          if (!string.IsNullOrEmpty(version) && !versionList.Contains(version))
          {
            versionList.Add(version);
          }
        }
      }

      return versionList;
    }

    /// <summary>
    /// Each label maps to its code times 100, so "V11.0" gives "3700", matching code 37 above; an
    /// unknown label or null returns an empty string.
    /// </summary>
    public static string InternalVersionConvert(string version)
    {
      var internalVersion = string.Empty;
      switch (version)
      {
        case "V12.0":
          internalVersion = "3800";
          break;
        case "V11.0":
          internalVersion = "3700";
          break;
        case "V10.0":
          internalVersion = "3600";
          break;
        case "V9.0":
          internalVersion = "3500";
          break;
        case "V8.8":
          internalVersion = "3400";
          break;
        case "V8.6":
          internalVersion = "3200";
          break;
        case "V8.4":
          internalVersion = "3000";
          break;
        case "V8.3":
          internalVersion = "2900";
          break;
        case "V8.2":
          internalVersion = "2800";
          break;
        case "V8.0":
          internalVersion = "2700";
          break;
        case "V7.3":
          internalVersion = "2500";
          break;
      }
      return internalVersion;
    }
  }
}
