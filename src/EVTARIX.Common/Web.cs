/*
 * Reads and writes typed values in an ASP.NET StateBag (view state) on behalf of control
 * properties, logging each access through TIDiagnostics.TraceLine. Getters fall back to a default
 * value when the bag is null, the key is absent, or the stored object is of the wrong type, in
 * which last case the InvalidCastException is passed to TIDiagnostics.HandleException. Setters
 * return true only when they actually store a new value, so callers can tell whether the state
 * changed. The short overloads forward to the full ones with an empty string, zero or false as the
 * default.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EVTARIX.Common {
	public static class TIWeb {
		public static string ViewStateGetString(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName) {
			return(ViewStateGetString(traceSwitch, viewState, className, propertyName, String.Empty));
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		public static string ViewStateGetString(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, string defaultValue) {
			// The trace text mimics a property getter name, e.g. className "Grid" and propertyName
			// "Title" give "Grid.get_Title".
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".get_"+propertyName);
			try {
				// A stored non-string object makes this cast throw, which the catch turns into the
				// default; a null bag behaves like a missing key.
				string strRetValue=(viewState!=null?(string)viewState[propertyName]:null);
				if (strRetValue==null)
					return(defaultValue);
				return(strRetValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(defaultValue);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		public static bool ViewStateSet(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, string value) {
			// A string value is logged in double quotes and a null value as the bare word null,
			// e.g. "Grid.set_Title(\"abc\")".
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".set_"+propertyName+"("+(value!=null?"\""+value+"\"":"null")+")");
			try {
				bool blnRetValue=false;
				if (viewState!=null) {
					// If the key currently holds a non-string, this cast throws and the method
					// returns false without writing.
					string strValue=(string)viewState[propertyName];
					// Ordinal comparison treats two nulls as equal, so assigning null to a missing
					// key reports no change and writes nothing.
					if (String.Compare(value, strValue, StringComparison.Ordinal)!=0) {
						viewState[propertyName]=value;
						blnRetValue=true;
					}
				}
				return(blnRetValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(false);
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		public static int ViewStateGetInt(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName) {
			return(ViewStateGetInt(traceSwitch, viewState, className, propertyName, 0));
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		public static int ViewStateGetInt(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, int defaultValue) {
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".get_"+propertyName);
			try {
				// A missing key yields null and therefore the default, while any stored non-int,
				// including a boxed long, fails the unboxing cast.
				object objRetValue=(viewState!=null?viewState[propertyName]:null);
				if (objRetValue!=null)
					return((int)objRetValue);
				return(defaultValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(defaultValue);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		public static bool ViewStateSet(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, int value) {
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".set_"+propertyName+"("+value+")");
			try {
				// Starts as true so that a missing key counts as a change and the value is stored
				// even when it is 0; a null bag gives false.
				bool blnRetValue=(viewState!=null);
				if (viewState!=null) {
					object objValue=viewState[propertyName];
					// With a stored value the result is true only if it differs, e.g. stored 5 and
					// value 5 gives false, while value 7 gives true and stores 7.
					if (objValue!=null)
						blnRetValue=(value!=(int)objValue);
					if (blnRetValue)
						viewState[propertyName]=value;
				}
				// True means the bag now holds a value it did not hold before.
				return(blnRetValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(false);
			}
		}

		public static bool ViewStateGetBoolean(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName) {
			return(ViewStateGetBoolean(traceSwitch, viewState, className, propertyName, false));
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		public static bool ViewStateGetBoolean(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, bool defaultValue) {
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".get_"+propertyName);
			try {
				object objRetValue=(viewState!=null?viewState[propertyName]:null);
				// Mirrors the int getter: a stored object that is not a boxed bool is caught as a
				// cast failure and yields the default.
				if (objRetValue!=null)
					return((bool)objRetValue);
				return(defaultValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(defaultValue);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVTARIX.Common.TIDiagnostics.TraceLine(System.Diagnostics.TraceSwitch,System.Diagnostics.TraceLevel,System.String)")]
		public static bool ViewStateSet(TraceSwitch traceSwitch, System.Web.UI.StateBag viewState, string className, string propertyName, bool value) {
			TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Verbose, className+".set_"+propertyName+"("+(value?"true":"false")+")");
			try {
				// Same change logic as the int setter: a missing key is always written, even with
				// false, and an existing equal value is left untouched.
				bool blnRetValue=(viewState!=null);
				if (viewState!=null) {
					object objValue=viewState[propertyName];
					if (objValue!=null)
						blnRetValue=(value!=(bool)objValue);
					if (blnRetValue)
						viewState[propertyName]=value;
				}
				return(blnRetValue);
			}
			catch (InvalidCastException exc) {
				TIDiagnostics.HandleException(traceSwitch, exc);
				return(false);
			}
		}
	}
} // EVTARIX.Common
