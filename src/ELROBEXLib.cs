/*
 * Exposes ELROBEX worksheet functions to Excel through an Add-in Express XLL module and answers
 * each one from a shared cache of remote calls. A function such as CubeGet builds a key string
 * from its own name and arguments and looks that key up in the batch dictionary. On a miss it
 * stores a new RemoteCall and returns the placeholder "*RECALC". Once SetValue gives that call a
 * value, the next evaluation with the same key returns it. Each call records the caller cells and
 * book-and-sheet names that use it, so the clear and invalidate helpers can target one worksheet
 * or workbook. Every data function first requires a registered instance that reports IsAuthed.
 */
using AddinExpress.MSO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using Elrobex.API;
using DrateTra.Utility;

namespace DrateTra {
  /// <summary>
  /// Holds the function descriptors for the ELROBEX category and the static state the functions
  /// share; the COM register and unregister hooks hand the type straight to the base module's XLL
  /// registration.
  /// </summary>
  [ComVisible(true)]
  public class ELROBEXLib : ADXXLLModule {

    /// <summary>
    /// Instance handed in through RegisterInstance. While it is null, the data functions return
    /// *ADDIN_ERR, or -1 for the counts and 0 for the cache count. While it reports not IsAuthed,
    /// they return *DISCONNECTED or -1.
    /// </summary>
    private static Instance active = null;
    private ADXExcelFunctionCategory ELROBEXCategory = null;
    /// <summary>
    /// Container handed to the category and to every descriptor's constructor in
    /// InitializeComponent; Dispose disposes it.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public ELROBEXLib() {
      InitializeComponent();
    }

    /// <summary>
    /// Creates the container on first request, so this never returns null, even when it is called
    /// before InitializeComponent has run.
    /// </summary>
    public override System.ComponentModel.IContainer GetContainer() {
      if (components == null)
        components = new System.ComponentModel.Container();
      return components;
    }

    [ComRegisterFunctionAttribute]
    public static void RegisterXLL(Type t) {
      ADXXLLModule.RegisterXLLInternal(t);
    }

    [ComUnregisterFunctionAttribute]
    public static void UnregisterXLL(Type t) {
      ADXXLLModule.UnregisterXLLInternal(t);
    }

    /// <summary>
    /// Yields null when the module that Add-in Express currently reports is not an ELROBEXLib.
    /// </summary>
    public static ELROBEXLib CurrentInstance => ADXXLLModule.CurrentInstance as ELROBEXLib;

    /// <summary>
    /// Builds a new outer collection, but the inner lists are the same objects stored in the batch
    /// dictionary, so changing them changes the cache.
    /// </summary>
    internal List<List<XLLContainer.RemoteCall>> BatchAll() {
      return XLLContainer.batch.Values.ToList();
    }
    internal List<XLLContainer.RemoteCall>[] BatchAllArray() {
      return XLLContainer.batch.Values.ToArray();
    }
    /// <summary>
    /// These wrappers forward to XLLContainer, whose collections are static fields, so the cache
    /// they touch is not tied to this module instance.
    /// </summary>
    internal int BatchSize(string worksheetKey) {
      return XLLContainer.BatchSize(worksheetKey);
    }
    internal void BatchInvalidate(string worksheetKey) {
      XLLContainer.BatchInvalidate(worksheetKey);
    }
    internal void BatchClear(string worksheetKey) {
      XLLContainer.BatchClear(worksheetKey);
    }
    public void BatchClearWorkbook(string workbookName) {
      XLLContainer.BatchClearWorkbook(workbookName);
    }

    /// <summary>
    /// Replaces the shared active instance, so the most recent registration is the one every
    /// function checks.
    /// </summary>
    internal void RegisterInstance(Instance instance) {
      Logging.GetDefaultInstance().Info("ELROBEXLib", "RegisterInstance", "Instance Set");
      active = instance;
    }

    /// <summary>
    /// Wired to OnEntry at the end of InitializeComponent and only writes a log line.
    /// </summary>
    private void ELROBEXLib_OnEntry(object sender, EventArgs e) {
      Logging.GetDefaultInstance().Info("ELROBEXLib", "ELROBEXLib_OnEntry", "Library Loaded");
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Builds the ELROBEX category, adds the descriptors to it, sets each one's Excel-facing name
    /// and flags, and hooks OnEntry. The data functions are marked IsVolatile, so Excel evaluates
    /// them on every recalculation, and a cell that returned *RECALC gets evaluated again.
    /// </summary>
    private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ELROBEXCategory = new AddinExpress.MSO.ADXExcelFunctionCategory(this.components);
            this.adxExcelFunctionDescriptor1 = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXRecalc = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.SelectionSet1 = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.VariableGet = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.AliasGet = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.CubeGetFirst = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ChildCount = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ChildGet = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXLogFile = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXIsDebugLogging = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXSetDebugLogging = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXCacheCellsCount = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.adxExcelFunctionDescriptor2 = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ELROBEXRecalcSheet = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ParentCount = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.ParentGet = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            this.adxExcelFunctionDescriptor3 = new AddinExpress.MSO.ADXExcelFunctionDescriptor(this.components);
            // 
            // ELROBEXCategory
            // 
            this.ELROBEXCategory.CategoryName = "ELROBEX";
            this.ELROBEXCategory.FunctionDescriptors.Add(this.adxExcelFunctionDescriptor1);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXRecalc);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.SelectionSet1);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.VariableGet);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.AliasGet);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.CubeGetFirst);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ChildCount);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ChildGet);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXLogFile);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXIsDebugLogging);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXSetDebugLogging);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXCacheCellsCount);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.adxExcelFunctionDescriptor2);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ELROBEXRecalcSheet);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ParentCount);
            this.ELROBEXCategory.FunctionDescriptors.Add(this.ParentGet);
            // 
            // adxExcelFunctionDescriptor1
            // 
            this.adxExcelFunctionDescriptor1.Description = "Returns a value from the specified cube at the specified combination of elements.";
            this.adxExcelFunctionDescriptor1.FunctionName = "CubeGet";
            this.adxExcelFunctionDescriptor1.IsMacro = false;
            this.adxExcelFunctionDescriptor1.IsVolatile = true;
            this.adxExcelFunctionDescriptor1.UnicodeName = "CubeGet";
            // 
            // ELROBEXRecalc
            // 
            this.ELROBEXRecalc.FunctionName = "ELROBEXRecalc";
            this.ELROBEXRecalc.UnicodeName = "ELROBEXRecalc";
            // 
            // SelectionSet1
            // 
            this.SelectionSet1.Description = "Returns the selected item in a set.";
            this.SelectionSet1.FunctionName = "SelectionSet";
            this.SelectionSet1.IsMacro = false;
            this.SelectionSet1.UnicodeName = "SelectionSet";
            // 
            // VariableGet
            // 
            this.VariableGet.Description = "Returns a variable value";
            this.VariableGet.FunctionName = "VariableGet";
            this.VariableGet.IsMacro = false;
            this.VariableGet.IsVolatile = true;
            this.VariableGet.UnicodeName = "VariableGet";
            // 
            // AliasGet
            // 
            this.AliasGet.Description = "Return the alias value for a specific alias and element";
            this.AliasGet.FunctionName = "AliasGet";
            this.AliasGet.IsMacro = false;
            this.AliasGet.IsVolatile = true;
            this.AliasGet.UnicodeName = "AliasGet";
            // 
            // CubeGetFirst
            // 
            this.CubeGetFirst.Description = "Returns a value in the initial pass, will ensure this runs and the result can be" +
    " used in subsequent calls.";
            this.CubeGetFirst.FunctionName = "CubeGetFirst";
            this.CubeGetFirst.IsMacro = false;
            this.CubeGetFirst.IsVolatile = true;
            this.CubeGetFirst.UnicodeName = "CubeGetFirst";
            // 
            // ChildCount
            // 
            this.ChildCount.Description = "Returns the number of children below an element";
            this.ChildCount.FunctionName = "ChildCount";
            this.ChildCount.IsMacro = false;
            this.ChildCount.IsVolatile = true;
            this.ChildCount.UnicodeName = "ChildCount";
            // 
            // ChildGet
            // 
            this.ChildGet.Description = "Returns the name of a child based on its index";
            this.ChildGet.FunctionName = "ChildGet";
            this.ChildGet.IsMacro = false;
            this.ChildGet.IsVolatile = true;
            this.ChildGet.UnicodeName = "ChildGet";
            // 
            // ELROBEXLogFile
            // 
            this.ELROBEXLogFile.Description = "Returns the path to the log file for the Excel Addin";
            this.ELROBEXLogFile.FunctionName = "ELROBEXLogFile";
            // 
            // ELROBEXIsDebugLogging
            // 
            this.ELROBEXIsDebugLogging.Description = "Returns a boolean flag describing if the debug log is turned on";
            this.ELROBEXIsDebugLogging.FunctionName = "ELROBEXIsDebugLogging";
            // 
            // ELROBEXSetDebugLogging
            // 
            this.ELROBEXSetDebugLogging.Description = "Turns off or on the debug logging function";
            this.ELROBEXSetDebugLogging.FunctionName = "ELROBEXSetDebugLogging";
            // 
            // ELROBEXCacheCellsCount
            // 
            this.ELROBEXCacheCellsCount.Description = "Returns the number of cells in the add-in internal cache";
            this.ELROBEXCacheCellsCount.FunctionName = "ELROBEXCacheCellsCount";
            // 
            // adxExcelFunctionDescriptor2
            // 
            this.adxExcelFunctionDescriptor2.Description = "Sends a value to the specified cube at the specified elements.";
            this.adxExcelFunctionDescriptor2.FunctionName = "CubeSend";
            this.adxExcelFunctionDescriptor2.IsMacro = false;
            this.adxExcelFunctionDescriptor2.IsVolatile = true;
            this.adxExcelFunctionDescriptor2.UnicodeName = "CubeSend";
            // 
            // ELROBEXRecalcSheet
            // 
            this.ELROBEXRecalcSheet.FunctionName = "ELROBEXRecalcSheet";
            this.ELROBEXRecalcSheet.UnicodeName = "ELROBEXRecalcSheet";
            // 
            // ParentCount
            // 
            this.ParentCount.Description = "Returns the number of parents above an element";
            this.ParentCount.FunctionName = "ParentCount";
            this.ParentCount.IsMacro = false;
            this.ParentCount.IsVolatile = true;
            this.ParentCount.UnicodeName = "ParentCount";
            // 
            // ParentGet
            // 
            this.ParentGet.Description = "Returns the name of a parent based on its index";
            this.ParentGet.FunctionName = "ParentGet";
            this.ParentGet.IsMacro = false;
            this.ParentGet.IsVolatile = true;
            this.ParentGet.UnicodeName = "ParentGet";
            // 
            // adxExcelFunctionDescriptor3
            // 
            this.adxExcelFunctionDescriptor3.IsMacro = false;
            this.adxExcelFunctionDescriptor3.IsVolatile = true;
            // 
            // ELROBEXLib
            // 
            this.AddinName = "ELROBEXLib";
            this.OnEntry += new System.EventHandler(this.ELROBEXLib_OnEntry);

    }

    #endregion

    /// <summary>
    /// Descriptor fields assigned in InitializeComponent. Each FunctionName set there matches a
    /// public static method of XLLContainer: SelectionSet1 is named SelectionSet,
    /// adxExcelFunctionDescriptor1 is CubeGet and adxExcelFunctionDescriptor2 is CubeSend.
    /// </summary>
    private ADXExcelFunctionDescriptor ELROBEXSetDebugLogging;

    private ADXExcelFunctionDescriptor ELROBEXRecalc;

    private ADXExcelFunctionDescriptor ELROBEXLogFile;

    private ADXExcelFunctionDescriptor ELROBEXIsDebugLogging;

    private ADXExcelFunctionDescriptor CubeGetFirst;

    private ADXExcelFunctionDescriptor SelectionSet1;

    private ADXExcelFunctionDescriptor VariableGet;

    private ADXExcelFunctionDescriptor AliasGet;

    private ADXExcelFunctionDescriptor ChildCount;

    private ADXExcelFunctionDescriptor ChildGet;

    private ADXExcelFunctionDescriptor ELROBEXCacheCellsCount;

    private ADXExcelFunctionDescriptor adxExcelFunctionDescriptor1;

    private ADXExcelFunctionDescriptor adxExcelFunctionDescriptor2;
    private ADXExcelFunctionDescriptor ELROBEXRecalcSheet;
    private global::AddinExpress.MSO.ADXExcelFunctionDescriptor ParentCount;
    private global::AddinExpress.MSO.ADXExcelFunctionDescriptor ParentGet;
    private global::AddinExpress.MSO.ADXExcelFunctionDescriptor adxExcelFunctionDescriptor3;

    //
    // Begin Excel function implementations
    //

    public static class XLLContainer {
      /// <summary>
      /// Resolves the module on every access, so it follows whichever instance Add-in Express
      /// currently reports.
      /// </summary>
      internal static ELROBEXLib Module {
        get { return ADXXLLModule.CurrentInstance as ELROBEXLib; }
      }

      /// <summary>
      /// Flat list holding the first call stored under each key, in insertion order; BatchSize
      /// counts it and BatchInvalidate walks it.
      /// </summary>
      private static List<RemoteCall> batchList = new List<RemoteCall>();
      /// <summary>
      /// Maps each key string to its list of calls. BatchStack creates one-element lists only,
      /// which is why the functions below treat bat[0] as the call for the key.
      /// </summary>
      internal static Dictionary<string, List<RemoteCall>> batch = new Dictionary<string, List<RemoteCall>>();
      /// <summary>
      /// Guards both collections in the size, clear and stack methods.
      /// </summary>
      private static object lockObject = new object();

      /// <summary>
      /// A null key counts every stored call. Otherwise it counts calls whose worksheet set
      /// contains the exact key; a call used on both "[B.xlsx]S1" and "[B.xlsx]S2" counts for
      /// either sheet.
      /// </summary>
      internal static int BatchSize(string worksheetKey = null) {
        lock (lockObject) {
          return worksheetKey == null ? batchList.Count : batchList.Count(x => x != null && x.IsOnWorksheet(worksheetKey));
        }
      }

      /// <summary>
      /// Drops a call if any of its worksheets belongs to the named workbook, even if it is also
      /// used by another workbook. A null name empties both collections.
      /// </summary>
      internal static void BatchClearWorkbook(string workbookName) {
        lock (lockObject) {
          if (workbookName != null) {
            // Remove all calls from the workbook

            // Remove all the calls from the batch list
            batchList = batchList.Where(x => (x != null && !x.IsOnWorkbook(workbookName))).ToList();

            // Iterates over a copy of the keys, because removing or replacing entries while
            // enumerating the live key collection would throw.
            foreach (string theKey in batch.Keys.ToList()) {
              List<RemoteCall> list = batch[theKey];
              if (list != null) {
                // keep only the calls from an OTHER workbook
                list = list.Where(rc => (rc != null && !rc.IsOnWorkbook(workbookName))).ToList();
                // An emptied list is removed rather than kept, so BatchPop returns null for that
                // key and the next evaluation starts a fresh request.
                if (list.Count == 0) {
                  batch.Remove(theKey);
                } else {
                  batch[theKey] = list;
                }
              }
            }

          } else {
            batchList.Clear();
            batch.Clear();
          }
        }
      }

      /// <summary>
      /// Same filtering as BatchClearWorkbook, but it matches one exact book-and-sheet string
      /// through IsOnWorksheet; a null key clears everything.
      /// </summary>
      internal static void BatchClear(string worksheetKey) {
        lock (lockObject) {
          if (worksheetKey != null) {
            // Remove all calls from the worksheet

            // Remove all the calls from the batch list
            batchList = batchList.Where(x => (x != null && !x.IsOnWorksheet(worksheetKey))).ToList();

            foreach (string theKey in batch.Keys.ToList()) {
              List<RemoteCall> list = batch[theKey];
              if (list != null) {
                // keep only the calls from an OTHER worksheet
                list = list.Where(rc => (rc != null && !rc.IsOnWorksheet(worksheetKey))).ToList();
                if (list.Count == 0) {
                  batch.Remove(theKey);
                } else {
                  batch[theKey] = list;
                }
              }
            }

          } else {
            batchList.Clear();
            batch.Clear();
          }
        }
      }
      /// <summary>
      /// Takes a snapshot of the flat list under the lock, then clears values outside it. The calls
      /// stay cached, so the next evaluation finds an entry with a null value and returns *RECALC
      /// until a new value is set.
      /// </summary>
      internal static void BatchInvalidate(string worksheetKey) {
        List<RemoteCall> bats = null;
        lock (lockObject) {
          bats = batchList.ToList();
        }
        for (int i = (bats.Count - 1); i >= 0; i--) {
          if (bats[i] != null && (worksheetKey == null || bats[i].IsOnWorksheet(worksheetKey))) {
            bats[i].Invalidate();
          }
        }
      }

      /// <summary>
      /// Returns the stored list without removing it, or null when the key has never been stacked
      /// or has since been cleared.
      /// </summary>
      public static object BatchPop(string input) {
        List<RemoteCall> calls;

        if (batch.TryGetValue(input, out calls)) return calls;

        return null;
      }

      /// <summary>
      /// For a new key, it stores func as a one-element list and also appends it to the flat list.
      /// For an existing key, func itself is not stored; only its first address and that address's
      /// sheet are merged into the call already held.
      /// </summary>
      public static string BatchStack(string input, object func, string bCacheFormula = null) {
        if (!batch.ContainsKey(input)) {
          List<RemoteCall> x = new List<RemoteCall>();
          lock (lockObject) {
            RemoteCall rc = (RemoteCall)func;
            x.Add(rc);
            batchList.Add(rc);
            batch.Add(input, x);
          }
        } else {
          // Addresses[0] is the address passed to the RemoteCall constructor.
          CallerAddress address = ((RemoteCall)func).Addresses[0];
          batch[input][0].AddAddress(address);
          batch[input][0].AddWorksheet(address.BookAndSheet);
        }
        // Every path returns the placeholder. A dependent cell that passes this string in as an
        // element returns it too, so the whole chain waits for the value.
        return "*RECALC";
      }

      #region Debugging

      public static string ELROBEXLogFile() {
        //Logging
        return Logging.GetDefaultInstance().Filename;
      }

      /// <summary>
      /// Echoes the argument, so the calling cell displays the state it just set.
      /// </summary>
      public static bool ELROBEXSetDebugLogging(bool shouldDebug) {
        Logging.GetDefaultInstance().IsDebugging = shouldDebug;
        return shouldDebug;
      }

      public static bool ELROBEXIsDebugLogging() {
        return Logging.GetDefaultInstance().IsDebugging;
      }

      #endregion
            
      /// <summary>
      /// Asks Excel for the calling reference and its book-and-sheet name. If the caller is not a
      /// cell range, the as-cast leaves reference null and this method throws; callers catch that
      /// and return *ERROR or -1.
      /// </summary>
      public static object GetCallerCell() {
        ADXExcelRef reference = XLLContainer.Module.CallWorksheetFunction(ADXExcelWorksheetFunction.xlfCaller) as ADXExcelRef;
        const ADXExcelWorksheetFunction xlSheetNm = (ADXExcelWorksheetFunction)0x4005;
        string workbookAndSheet = XLLContainer.Module.CallWorksheetFunction(xlSheetNm, reference).ToString();
        // Adds one to each zero-based bound, so a caller at RowFirst 0 and ColumnFirst 2 becomes
        // row 1, column 3.
        return new CallerAddress(workbookAndSheet, reference.RowFirst + 1, reference.ColumnFirst + 1, reference.RowLast + 1, reference.ColumnLast + 1);
      }

      public static string GetCallerWorksheet() {
        ADXExcelRef reference = XLLContainer.Module.CallWorksheetFunction(ADXExcelWorksheetFunction.xlfCaller) as ADXExcelRef;
        const ADXExcelWorksheetFunction xlSheetNm = (ADXExcelWorksheetFunction)0x4005;
        return XLLContainer.Module.CallWorksheetFunction(xlSheetNm, reference).ToString();
      }

      // Recalc
      public static void ELROBEXRecalc() {
        // ELROBEXRecalc passes true and ELROBEXRecalcSheet passes false to Manager.Recalculate;
        // that flag is the only difference between them.
        Manager.Recalculate(true);
      }

      public static void ELROBEXRecalcSheet() {
        Manager.Recalculate(false);
      }

      /// <summary>
      /// Returns selection unchanged and builds no remote call.
      /// </summary>
      public static string SelectionSet(string modelId, string appId, string workviewId, string dimensionName, string selection) {
        return selection;
      }

      /// <summary>
      /// Same as CubeGet, except that the key prefix is "cubegetfirst-", the stored call is a
      /// RemoteCallCubeGetFirst and there is no s_processing check, so it still queues while
      /// CubeGet reports *PROCESSING.
      /// </summary>
      public static object CubeGetFirst(string activity, string cube,
                          string element1,
                          string element2 = null, string element3 = null, string element4 = null, string element5 = null, string element6 = null,
                          string element7 = null, string element8 = null, string element9 = null, string element10 = null, string element11 = null,
                          string element12 = null, string element13 = null, string element14 = null, string element15 = null, string element16 = null,
                          string element17 = null, string element18 = null, string element19 = null, string element20 = null, string element21 = null,
                          string element22 = null, string element23 = null, string element24 = null, string element25 = null) {

        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        // Omitted trailing arguments arrive as null and are trimmed off in CubeGetEither.
        string[] elms = new string[]{element1, element2, element3,element4,element5,element6,element7,element8,
            element9,element10,element11,element12,element13,element14,element15,element16,element17,element18,element19,element20,
            element21,element22,element23,element24,element25};

        return XLLContainer.CubeGetEither(activity, cube, elms, true);
      }

      public static int ELROBEXCacheCellsCount() {
        if (active == null) {
          return 0;
        }
        // Counts the keys held in the flat list, not the caller cells merged into them.
        return XLLContainer.BatchSize();
      }

      /// <summary>
      /// Queues a value to write, keyed by activity, cube and up to 23 elements. It returns *RECALC
      /// until the stored RemoteCallCubeSet has a result, then returns that result.
      /// </summary>
      public static object CubeSend(string sentValue, string activity, string cube,
                          string element1,
                          string element2 = null, string element3 = null, string element4 = null, string element5 = null, string element6 = null,
                          string element7 = null, string element8 = null, string element9 = null, string element10 = null, string element11 = null,
                          string element12 = null, string element13 = null, string element14 = null, string element15 = null, string element16 = null,
                          string element17 = null, string element18 = null, string element19 = null, string element20 = null, string element21 = null,
                          string element22 = null, string element23 = null) {
        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        string[] elms = new string[]{element1, element2, element3,element4,element5,element6,element7,element8,
            element9,element10,element11,element12,element13,element14,element15,element16,element17,element18,element19,element20,
            element21,element22,element23};

        // The first null or empty element ends the list: {"A","B","",...} is resized to length 2,
        // and any element after the gap is dropped. Sentinel strings in kept elements are returned
        // as they are, so errors and placeholders spread to dependent cells.
        for (int i = 0; i < elms.Length; i++) {
          if (elms[i] == null || elms[i] == "") {
            Array.Resize(ref elms, i); //Resize it to not have any elements that aren't there
            break;
          } else {
            if (elms[i] == "*RECALC") {
              return "*RECALC";
            }
            if (elms[i] == "*ERROR") {
              //Recursively refusing to calculate things that return errors
              return "*ERROR";
            }
            if (elms[i] == "*ADDIN_ERR") {
              //Recursively refusing to calculate things that return errors
              return "*ADDIN_ERR";
            }
            if (elms[i] == "*DISCONNECTED") {
              return "*DISCONNECTED";
            }
          }
        }

        try {
          CallerAddress address = (CallerAddress)XLLContainer.GetCallerCell();
          // Activity "Plan", cube "Sales" and elements {"Y1","East"} give
          // "cubesent-Plan-Sales-Y1-East". Because the parts are joined with hyphens, elements
          // {"A-B"} and {"A","B"} produce the same key and share one call.
          string guid = "cubesent-" + activity + "-" + cube + "-" + String.Join("-", elms);
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;

          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallCubeSet(XLLContainer.GetCallerCell(), sentValue, activity, cube, elms, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          // Null means the call has not been given a value yet, or was invalidated.
          object ret = valueForAddress(bat, RemoteCall.Function.CubeSet, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallCubeSet(XLLContainer.GetCallerCell(), sentValue, activity, cube, elms, guid);
            // Records this caller on the stored call before BatchStack merges the same cell again
            // and returns *RECALC.
            if (bat.Count == 1) {
              bat[0].AddAddress(address);
              bat[0].AddWorksheet(address.BookAndSheet);
            }
            return XLLContainer.BatchStack(guid, rc);
          }

          // Resolved path: this caller is still recorded, so clearing or invalidating its sheet
          // affects this call.
          if (bat.Count == 1) {
            bat[0].AddAddress(address);
            bat[0].AddWorksheet(address.BookAndSheet);
          }
          return ret;

        } catch (Exception) {
          // Exceptions from GetCallerCell or the casts become *ERROR here without a log entry,
          // unlike the string functions below.
          return "*ERROR";
        }
      }

      public static object CubeGet(string activity, string cube,
                          string element1,
                          string element2 = null, string element3 = null, string element4 = null, string element5 = null, string element6 = null,
                          string element7 = null, string element8 = null, string element9 = null, string element10 = null, string element11 = null,
                          string element12 = null, string element13 = null, string element14 = null, string element15 = null, string element16 = null,
                          string element17 = null, string element18 = null, string element19 = null, string element20 = null, string element21 = null,
                          string element22 = null, string element23 = null, string element24 = null, string element25 = null) {
        // Checked before everything else, so while the flag is set no call is queued and no
        // instance check runs.
        if (Workviews.Workview.s_processing) return "*PROCESSING";

        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        string[] elms = new string[]{element1, element2, element3,element4,element5,element6,element7,element8,
            element9,element10,element11,element12,element13,element14,element15,element16,element17,element18,element19,element20,
            element21,element22,element23,element24,element25};

        return XLLContainer.CubeGetEither(activity, cube, elms, false);
      }

      /// <summary>
      /// Shared body of CubeGet and CubeGetFirst; it follows the same trim, key, look-up and stack
      /// steps as CubeSend.
      /// </summary>
      private static object CubeGetEither(string activity, string cube, string[] elms, bool isFirst) {
        for (int i = 0; i < elms.Length; i++) {
          if (elms[i] == null || elms[i] == "") {
            Array.Resize(ref elms, i); //Resize it to not have any elements that aren't there
            break;
          } else {
            if (elms[i] == "*RECALC") {
              return "*RECALC";
            }
            if (elms[i] == "*ERROR") {
              //Recursively refusing to calculate things that return errors
              return "*ERROR";
            }
            if (elms[i] == "*ADDIN_ERR") {
              //Recursively refusing to calculate things that return errors
              return "*ADDIN_ERR";
            }
            if (elms[i] == "*DISCONNECTED") {
              return "*DISCONNECTED";
            }
          }
        }

        try {
          CallerAddress address = (CallerAddress)XLLContainer.GetCallerCell();
          string guid = "cubeget-" + activity + "-" + cube + "-" + String.Join("-", elms);
          // The separate prefix keeps CubeGet and CubeGetFirst with identical arguments in
          // different cache entries.
          if (isFirst) {
            guid = "cubegetfirst-" + activity + "-" + cube + "-" + String.Join("-", elms);
          }

          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            RemoteCall rc = null;
            if (isFirst) {
              rc = new RemoteCallCubeGetFirst(address, activity, cube, elms, guid);
            } else {
              rc = new RemoteCallCubeGet(address, activity, cube, elms, guid);
            }
            return XLLContainer.BatchStack(guid, rc);
          }

          // The function tag must match as well as the key, so a call of another kind stored under
          // this key yields null.
          object ret = valueForAddress(bat, isFirst ? RemoteCall.Function.CubeGetFirst : RemoteCall.Function.CubeGet, guid);
          if (ret == null) {
            RemoteCall rc = null;
            if (isFirst) {
              rc = new RemoteCallCubeGetFirst(address, activity, cube, elms, guid);
            } else {
              rc = new RemoteCallCubeGet(address, activity, cube, elms, guid);
            }
            if (bat.Count == 1) {
              bat[0].AddAddress(address);
              bat[0].AddWorksheet(address.BookAndSheet);
            }
            return XLLContainer.BatchStack(guid, rc);
          }
          if (bat.Count == 1) {
            bat[0].AddAddress(address);
            bat[0].AddWorksheet(address.BookAndSheet);
          }
          return ret;

        } catch (Exception) {
          return "*ERROR";
        }
      }

      /// <summary>
      /// Key is "variableget-" plus app and variable. Unlike the cube functions, a cell that reads
      /// an already resolved entry is not added to its addresses or worksheets.
      /// </summary>
      public static string VariableGet(string appName, string variableName) {
        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }
        try {
          string guid = "variableget-" + appName + "-" + variableName;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallVariableGet(XLLContainer.GetCallerCell(), appName, variableName, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          object ret = valueForAddress(bat, RemoteCall.Function.VariableGet, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallVariableGet(XLLContainer.GetCallerCell(), appName, variableName, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          // A stored value that is not a string makes this cast throw, and the catch logs it and
          // returns *ERROR.
          return (String)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "VariableGet", "Storing the RemoteCall", x);
          return "*ERROR";
        }
      }

      /// <summary>
      /// Key prefix is "alaisget-" followed by the four arguments; otherwise it follows the same
      /// steps as VariableGet.
      /// </summary>
      public static string AliasGet(string application, string dimensionName, string aliasName, string elementName) {
        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        try {
          string guid = "alaisget-" + application + "-" + dimensionName + "-" + aliasName + "-" + elementName;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallAliasGet(XLLContainer.GetCallerCell(), application, dimensionName, aliasName, elementName, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          object ret = valueForAddress(bat, RemoteCall.Function.AliasGet, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallAliasGet(XLLContainer.GetCallerCell(), application, dimensionName, aliasName, elementName, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          return (String)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "AliasGet", "Storing the RemoteCall", x);
          return "*ERROR";
        }
      }

      /// <summary>
      /// The index is part of the key, so ("App","Dim","H","E",0) gives "childget-App-Dim-H-E-0",
      /// and every index is a separate call.
      /// </summary>
      public static string ChildGet(string application, string dimensionName, string hierarchyName, string elementName, Int32 index) {
        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        try {
          string guid = "childget-" + application + "-" + dimensionName + "-" + hierarchyName + "-" + elementName + "-" + index;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallChildGet(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, index, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          object ret = valueForAddress(bat, RemoteCall.Function.ChildGet, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallChildGet(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, index, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          return (String)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "ChildGet", "Storing the RemoteCall", x);
          return "*ERROR";
        }
      }

      /// <summary>
      /// Same steps as ChildGet with the "parentget-" prefix and a RemoteCallParentGet.
      /// </summary>
      public static string ParentGet(string application, string dimensionName, string hierarchyName, string elementName, Int32 index) {
        if (active == null) {
          return "*ADDIN_ERR";
        }

        if (!active.IsAuthed) {
          return "*DISCONNECTED";
        }

        try {
          string guid = "parentget-" + application + "-" + dimensionName + "-" + hierarchyName + "-" + elementName + "-" + index;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallParentGet(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, index, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          object ret = valueForAddress(bat, RemoteCall.Function.ParentGet, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallParentGet(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, index, guid);
            return XLLContainer.BatchStack(guid, rc);
          }

          return (String)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "ParentGet", "Storing the RemoteCall", x);
          return "*ERROR";
        }
      }

      /// <summary>
      /// Returns -1 when unregistered, unauthenticated, pending or failing, so a cell cannot tell
      /// these cases apart. The *RECALC string from BatchStack is discarded.
      /// </summary>
      public static int ParentCount(string application, string dimensionName, string hierarchyName, string elementName) {
        if (active == null) {
          return -1;
        }

        if (!active.IsAuthed) {
          return -1;
        }

        try {
          string guid = "parentcount-" + application + "-" + dimensionName + "-" + hierarchyName + "-" + elementName;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallParentCount(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, guid);
            XLLContainer.BatchStack(guid, rc);
            return -1;
          }

          object ret = valueForAddress(bat, RemoteCall.Function.ParentCount, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallParentCount(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, guid);
            XLLContainer.BatchStack(guid, rc);
            return -1;
          }

          // Unboxing needs a boxed int exactly; any other numeric type throws and becomes -1
          // through the catch.
          return (int)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "ParentCount", "Storing the RemoteCall", x);
          return -1;
        }
      }

      /// <summary>
      /// Same steps as ParentCount with the "childcount-" prefix and a RemoteCallChildCount.
      /// </summary>
      public static int ChildCount(string application, string dimensionName, string hierarchyName, string elementName) {
        if (active == null) {
          return -1;
        }

        if (!active.IsAuthed) {
          return -1;
        }

        try {
          string guid = "childcount-" + application + "-" + dimensionName + "-" + hierarchyName + "-" + elementName;
          List<RemoteCall> bat = XLLContainer.BatchPop(guid) as List<RemoteCall>;
          if (bat == null) {
            //New request
            RemoteCall rc = new RemoteCallChildCount(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, guid);
            XLLContainer.BatchStack(guid, rc);
            return -1;
          }

          object ret = valueForAddress(bat, RemoteCall.Function.ChildCount, guid);
          if (ret == null) {
            //New request for the same cell
            RemoteCall rc = new RemoteCallChildCount(XLLContainer.GetCallerCell(), application, dimensionName, hierarchyName, elementName, guid);
            XLLContainer.BatchStack(guid, rc);
            return -1;
          }

          return (int)ret;

        } catch (Exception x) {
          Logging.GetDefaultInstance().LogException("ELROBEXLib", "ChildCount", "Storing the RemoteCall", x);
          return -1;
        }
      }

      //
      // End Excel function implementations
      //

      //Check if the value stored in that address already exists
      private static object valueForAddress(List<RemoteCall> calls, RemoteCall.Function function, string input) {
        // Matches on function tag and key only, with no caller address compared, and returns the
        // value of the first match or null when none matches.
        for (int i = 0; i < calls.Count; i++) {
          RemoteCall call = calls[i];
          if (call.GetFunction() == function) {
            if (call.GetInput() == input) {
              return call.Value();
            }
          }
        }
        return null;
      }

      /// <summary>
      /// One cached request: its key, its function tag, the caller cells and sheets that use it,
      /// and its result. A null result means unresolved.
      /// </summary>
      public class RemoteCall {
        /// <summary>
        /// Function tag compared by valueForAddress alongside the key.
        /// </summary>
        public enum Function { Unknown, CubeGet, CubeGetFirst, ParentCount, ParentGet, ChildCount, ChildGet, VariableGet, AliasGet, CubeSet }

        //Inputs into the function
        private string input;
        /// <summary>
        /// Stored as objects; the constructor and AddAddress accept object.
        /// </summary>
        private List<object> _addresses = new List<object>();
        /// <summary>
        /// The getter casts every entry to CallerAddress and returns a new list, so edits to the
        /// returned list are not kept. A stored entry of another type makes the getter throw.
        /// </summary>
        public List<CallerAddress> Addresses {
          get {
            return _addresses.Cast<CallerAddress>().ToList();
          }
          set {
            _addresses = value.Cast<object>().ToList();
          }
        }

        Function function = Function.Unknown;

        //All of the worksheets that make use of this as a value
        //Used when deciding which worksheets to recalculate if this call has been invalidated
        private HashSet<String> worksheets = new HashSet<string>();

        //Helpful in knowing if this call is resolved
        object value = null;

        /// <summary>
        /// The address must be a CallerAddress or the cast throws. Its BookAndSheet seeds the
        /// worksheet set.
        /// </summary>
        public RemoteCall(object address, Function function, string input) {
          _addresses.Add(address);
          this.function = function;
          this.input = input;
          worksheets.Add(((CallerAddress)address).BookAndSheet);
        }
        /// <summary>
        /// Clears the result so IsSolved turns false and the next evaluation returns *RECALC while
        /// the call stays cached.
        /// </summary>
        internal void Invalidate() {
          value = null;
        }
        internal void SetValue(object value) {
          this.value = value;
        }
        /// <summary>
        /// A result of null cannot be told apart from an unresolved call.
        /// </summary>
        public bool IsSolved() {
          if (value != null) return true;
          return false;
        }
        public Function GetFunction() {
          return function;
        }
        public object Value() {
          return value;
        }
        //Used to determine if the call exists already
        internal string GetInput() {
          return input;
        }
        /// <summary>
        /// Contains compares with the stored objects' Equals, so a repeat caller is skipped only as
        /// far as CallerAddress equality allows.
        /// </summary>
        internal void AddAddress(object address) {
          if (!_addresses.Contains(address)) {
            _addresses.Add(address);
          }
        }
        //Used to keep track of all the worksheets that make use of this call's value
        internal void AddWorksheet(string worksheet) {
          worksheets.Add(worksheet);
        }
        /// <summary>
        /// Exact, case-sensitive match against the stored book-and-sheet strings.
        /// </summary>
        internal bool IsOnWorksheet(string worksheet) {
          return worksheets.Contains(worksheet);
        }
        /// <summary>
        /// Uses StartsWith with the current culture; the closing bracket keeps "Book1" from
        /// matching "[Book10]Sheet1".
        /// </summary>
        internal bool IsOnWorkbook(string workbook) {
          // worksheet will be [workbook]sheet
          return worksheets.Any(worksheet => worksheet.StartsWith("[" + workbook + "]"));
        }
        /// <summary>
        /// Returns the live set, not a copy.
        /// </summary>
        public HashSet<string> Worksheets {
          get {
            return worksheets;
          }
        }
      }

      /// <summary>
      /// Holds the arguments of an alias request; the key and function tag are fixed through the
      /// base constructor.
      /// </summary>
      public class RemoteCallAliasGet : RemoteCall {
        string application = null;
        string dimension = null;
        string alias = null;
        string element = null;
        public RemoteCallAliasGet(object address, string application, string dimension, string alias, string element, string input) : base(address, Function.AliasGet, input) {
          this.application = application;
          this.dimension = dimension;
          this.alias = alias;
          this.element = element;
        }

        internal string GetApplication() {
          return application;
        }

        internal string GetDimension() {
          return dimension;
        }

        internal string GetAlias() {
          return alias;
        }

        internal string GetElement() {
          return element;
        }
      }

      /// <summary>
      /// Holds the arguments of a variable request; application is a public field, while the
      /// variable is read through GetVariable.
      /// </summary>
      public class RemoteCallVariableGet : RemoteCall {
        string variable = null;
        public string application = null;

        public RemoteCallVariableGet(object address, string application, string variable, string input) : base(address, Function.VariableGet, input) {
          this.variable = variable;
          this.application = application;
        }

        public string GetVariable() {
          return variable;
        }

        public string GetApplication() {
          return application;
        }
      }

      /// <summary>
      /// Holds a cube-read request; the elements array is the trimmed one built in CubeGetEither.
      /// </summary>
      public class RemoteCallCubeGet : RemoteCall {
        string application = null;
        string cube = null;
        string[] elms = null;

        public RemoteCallCubeGet(object address, string application, string cube, string[] elms, string input) : base(address, Function.CubeGet, input) {
          this.application = application;
          this.cube = cube;
          this.elms = elms;
        }
        internal void SetApplication(string application) {
          this.application = application;
        }
        internal void SetElms(string[] elms) {
          this.elms = elms;
        }
        internal void SetCube(string cube) {
          this.cube = cube;
        }
        public string GetApplication() {
          return application;
        }
        public string[] GetElms() {
          return elms;
        }
        public string GetCube() {
          return cube;
        }
      }

      /// <summary>
      /// Holds a cube write; its value field is the value to send, separate from the private result
      /// kept in RemoteCall.
      /// </summary>
      public class RemoteCallCubeSet : RemoteCall {
        string application = null;
        string cube = null;
        string[] elms = null;
        string value = null;

        public RemoteCallCubeSet(object address, string value, string application, string cube, string[] elms, string input) : base(address, Function.CubeSet, input) {
          this.value = value;
          this.application = application;
          this.cube = cube;
          this.elms = elms;
        }
        /// <summary>
        /// On a variable typed RemoteCallCubeSet, a call to SetValue with a string binds to this
        /// overload and replaces the value to send. Only a call made through a RemoteCall reference
        /// stores the result.
        /// </summary>
        internal void SetValue(string value) {
          this.value = value;
        }
        internal void SetApplication(string application) {
          this.application = application;
        }
        internal void SetElms(string[] elms) {
          this.elms = elms;
        }
        internal void SetCube(string cube) {
          this.cube = cube;
        }
        public string GetValue() {
          return value;
        }
        public string GetApplication() {
          return application;
        }
        public string[] GetElms() {
          return elms;
        }
        public string GetCube() {
          return cube;
        }
      }

      /// <summary>
      /// Same fields as RemoteCallCubeGet under the CubeGetFirst tag, so valueForAddress keeps the
      /// two kinds apart.
      /// </summary>
      public class RemoteCallCubeGetFirst : RemoteCall {
        string application = null;
        string cube = null;
        string[] elms = null;

        public RemoteCallCubeGetFirst(object address, string application, string cube, string[] elms, string input) : base(address, Function.CubeGetFirst, input) {
          this.application = application;
          this.cube = cube;
          this.elms = elms;
        }

        internal void SetApplication(string application) {
          this.application = application;
        }
        internal void SetElms(string[] elms) {
          this.elms = elms;
        }
        internal void SetCube(string cube) {
          this.cube = cube;
        }
        public string GetApplication() {
          return application;
        }
        public string[] GetElms() {
          return elms;
        }
        public string GetCube() {
          return cube;
        }
      }

      /// <summary>
      /// Holds a child-by-index request; the index is also part of its key.
      /// </summary>
      public class RemoteCallChildGet : RemoteCall {
        string application;
        string dimension = null;
        string hierarchy = null;
        string element = null;
        int index = 0;

        public RemoteCallChildGet(object address, string application, string dimension, string hierarchy, string element, int index, string input) : base(address, Function.ChildGet, input) {
          this.application = application;
          this.dimension = dimension;
          this.hierarchy = hierarchy;
          this.element = element;
          this.index = index;
        }

        internal string GetApplication() {
          return application;
        }
        internal string GetDimension() {
          return dimension;
        }
        internal string GetHierarchy() {
          return hierarchy;
        }
        internal string GetElement() {
          return element;
        }
        internal int GetIndex() {
          return index;
        }
      }

      /// <summary>
      /// Holds a parent-by-index request; the index is also part of its key.
      /// </summary>
      public class RemoteCallParentGet : RemoteCall {
        string application;
        string dimension = null;
        string hierarchy = null;
        string element = null;
        int index = 0;

        public RemoteCallParentGet(object address, string application, string dimension, string hierarchy, string element, int index, string input) : base(address, Function.ParentGet, input) {
          this.application = application;
          this.dimension = dimension;
          this.hierarchy = hierarchy;
          this.element = element;
          this.index = index;
        }

        internal string GetApplication() {
          return application;
        }
        internal string GetDimension() {
          return dimension;
        }
        internal string GetHierarchy() {
          return hierarchy;
        }
        internal string GetElement() {
          return element;
        }
        internal int GetIndex() {
          return index;
        }
      }

      /// <summary>
      /// Holds a child-count request; the value is read back through an int unboxing in ChildCount.
      /// </summary>
      public class RemoteCallChildCount : RemoteCall {
        string application = null;
        string dimension = null;
        string hierarchy = null;
        string element = null;

        public RemoteCallChildCount(object address, string application, string dimension, string hierarchy, string element, string input) : base(address, Function.ChildCount, input) {
          this.application = application;
          this.dimension = dimension;
          this.hierarchy = hierarchy;
          this.element = element;
        }

        internal string GetApplication() {
          return application;
        }
        internal string GetDimension() {
          return dimension;
        }
        internal string GetHierarchy() {
          return hierarchy;
        }
        internal string GetElement() {
          return element;
        }
      }

      /// <summary>
      /// Holds a parent-count request; the value is read back through an int unboxing in
      /// ParentCount.
      /// </summary>
      public class RemoteCallParentCount : RemoteCall {
        string application = null;
        string dimension = null;
        string hierarchy = null;
        string element = null;

        public RemoteCallParentCount(object address, string application, string dimension, string hierarchy, string element, string input) : base(address, Function.ParentCount, input) {
          this.application = application;
          this.dimension = dimension;
          this.hierarchy = hierarchy;
          this.element = element;
        }

        internal string GetApplication() {
          return application;
        }
        internal string GetDimension() {
          return dimension;
        }
        internal string GetHierarchy() {
          return hierarchy;
        }
        internal string GetElement() {
          return element;
        }
      }
    }
  }
}
