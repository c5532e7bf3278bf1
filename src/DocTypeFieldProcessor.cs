/*
 * Maps a field type name to one shared processor object that draws, summarizes, merges and edits
 * values of that type on a document form. A caller gets a processor from the static factory by
 * type string. It then calls DisplayFieldOnForm to build a text or image primitive,
 * SuggestFieldMessage for a text summary, ApplySuggestedValue to carry part of an old value into a
 * suggested one, and EditField to open a dialog or toggle the value, with the new value passed
 * back through result. The index argument selects one part of the stored value: a line, a list
 * slot, a radio option or a sub-field. Record and table processors unpack a packed object list and
 * pass each cell to the processor for the matching sub-field type, with index 0 and multiline off.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegDoc {
    /// <summary>
    /// Processors keep no per-field state, because the factory hands the same instance to every
    /// field of a type. All they need comes from the DocTypeField and value arguments.
    /// </summary>
    public abstract class DocTypeFieldProcessor {
        #region Factory
        /// <summary>
        /// Null until the first Processor call fills it.
        /// </summary>
        static Dictionary<string, DocTypeFieldProcessor> all_ = null;

        /// <summary>
        /// Keys are matched case-sensitively, and any name that is not registered, such as "Text"
        /// or "memo", falls back to the plain text processor. So an unknown type still shows and
        /// edits its value as a string. The name must not be null, because Dictionary.ContainsKey
        /// throws ArgumentNullException for a null key.
        /// </summary>
        public static DocTypeFieldProcessor Processor(string type) {
            // The registry is built once, on first use, and every later call reuses the same
            // instances.
            if (all_ == null) {
                all_ = new Dictionary<string, DocTypeFieldProcessor>();
                all_["string"] = new DocTypeFieldStringProcessor();
                all_["date"] = new DocTypeFieldDateProcessor();
                all_["bool"] = new DocTypeFieldBoolProcessor();
                all_["checklist"] = new DocTypeFieldCheckListProcessor();
                all_["radiolist"] = new DocTypeFieldRadioListProcessor();
                all_["signature"] = new DocTypeFieldSignatureProcessor();
                all_["record"] = new DocTypeFieldRecordProcessor();
                all_["table"] = new DocTypeFieldTableProcessor();
                all_["check"] = new DocTypeFieldCheckProcessor();
                all_["boolean"] = new DocTypeFieldBooleanProcessor();
                all_["radio"] = new DocTypeFieldRadioProcessor();
                all_["text"] = new DocTypeFieldTextProcessor();
                all_["textlist"] = new DocTypeFieldTextListProcessor();
                all_["combo"] = new DocTypeFieldComboProcessor();
            }
            return all_.ContainsKey(type) ? all_[type] : all_["text"];
        }
        #endregion
        /// <summary>
        /// Builds the primitive to draw for the part of value chosen by index. Several processors
        /// return null when there is nothing to draw, such as an unchecked box or an index past the
        /// stored parts.
        /// </summary>
        public abstract Common.Report.Tool3.Primitive DisplayFieldOnForm(  DocTypeField field,
                                                                            object value,
                                                                            int index,
                                                                            bool multiline);
        /// <summary>
        /// Returns a text form of the chosen part of value. The empty or missing case gives "",
        /// "Unchecked" or null, depending on the processor.
        /// </summary>
        public abstract string SuggestFieldMessage( DocTypeField field,
                                                    object value,
                                                    int index,
                                                    bool multiline);
        /// <summary>
        /// The default keeps the old value and ignores the suggested one. Processors that merge
        /// part by part override it to put the old slot at index into the suggested value.
        /// </summary>
        public virtual object ApplySuggestedValue(  DocTypeField field,
                                                    object old,
                                                    object value,
                                                    int index,
                                                    bool multiline) {
            return old;
        }
        /// <summary>
        /// Returns true when result holds a new value to store. It returns false when the user
        /// cancelled or the index cannot be edited, and result is then null. contextFactory
        /// defaults to null, so calls that leave it out, including the nested calls from the record
        /// and table processors, give text fields no hint source.
        /// </summary>
        public abstract bool EditField( DocTypeField field,
                                        object value,
                                        int index,
                                        out object result,
                                        bool multiline,
                                        ContextInformation.Factory contextFactory = null);
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldComboProcessor : DocTypeFieldProcessor {
        #region Supplimentary
        /// <summary>
        /// Parses the "items" entry of field.More as key:value pairs separated by semicolons, with
        /// keys and labels trimmed. For "a: Apple; b : Banana" the map is a→Apple and b→Banana. An
        /// entry without exactly one colon, such as "x" or "x:y:z", becomes both key and label,
        /// untrimmed. A trailing semicolon adds an empty key, a repeated key keeps its last label,
        /// and a field without "items" gives an empty map.
        /// </summary>
        public Dictionary<string, string> Items(DocTypeField field) {
            Dictionary<string, string> all = new Dictionary<string, string>();
            if (field.More.ContainsKey("items")) {
                string[] itms = field.More["items"].Split(';');
                foreach (string itm in itms) {
                    string[] kev = itm.Split(':');
                    if (kev.Length == 2) all[kev[0].Trim()] = kev[1].Trim();
                    else all[itm] = itm;
                }
            }
            return all;
        }
        #endregion
        /// <summary>
        /// Shows the label for the stored key, centred. A key that is not in the item list shows as
        /// empty text.
        /// </summary>
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(string v, DocTypeField field) {
            Dictionary<string, string> all = Items(field);
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.AdjustFont = true;
            p.XCentralize = true;
            p.YCentralize = true;
            p.Text = all.ContainsKey(v) ? all[v] : "";
            return p;
        }
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            string v = value == null ? "" : (value as string).Trim();
            return DisplayFieldOnForm(v, field);
        }
        /// <summary>
        /// Returns the label for the stored key, or "" when the value is not a string or not a
        /// listed key.
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            Dictionary<string, string> all = Items(field);
            string str = value as string;
            return str != null && all.ContainsKey(str) ? all[str] : "";
        }
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            return old;
        }
        /// <summary>
        /// Steps the value through the item keys instead of opening a dialog, and always reports a
        /// change. The current key's position plus one picks the next key. An unknown value has
        /// position -1 and so moves to the first key, and stepping past the last key gives null.
        /// With keys a and b the sequence is null → a → b → null. With no items the value always
        /// becomes null.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            string str = value as string;
            if (str == null) str = "";
            Dictionary<string, string> all = Items(field);
            List<string> keys = all.Keys.ToList();
            int i = keys.IndexOf(str) + 1;
            if (i == all.Count) i = -1;
            result = i == -1 ? null : keys[i];
            return true;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldTextProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// The text is not trimmed here; the public overload trims it before calling.
        /// </summary>
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(string v) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.AdjustFont = true;
            p.Text = v;
            return p;
        }
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            string v = value == null ? "" : (value as string).Trim();
            return DisplayFieldOnForm(v);
        }
        /// <summary>
        /// Returns the raw value, untrimmed, when it is a string, and null otherwise.
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return value as string;
        }
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            return old;
        }
        /// <summary>
        /// field.Multi chooses between the one-line AskText and the multi-line AskLongText dialog,
        /// and only the one-line dialog gets hints. A null or non-string value opens the dialog
        /// empty. On OK the dialog text replaces the whole value.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            string str = value as string;
            if (str == null) str = "";
            if (!field.Multi) {
                Utils.Dialog.AskText dlg = new Utils.Dialog.AskText();
                dlg.Value = str;
                // Hints come from contextFactory.Hint for the key named by the field's "hint"
                // entry. They are used only when that call returns a string array, and none are
                // added when there is no factory.
                if (field.More.ContainsKey("hint")) {
                    string key = field.More["hint"];
                    string[] hints = contextFactory == null ? null : (contextFactory.Hint(key) as string[]);
                    if (hints != null) dlg.AddHint(hints);
                }
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    result = dlg.Value;
                    return true;
                }
            }
            else {
                Utils.Dialog.AskLongText dlg = new Utils.Dialog.AskLongText(str);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    result = dlg.Value;
                    return true;
                }
            }
            // Cancel in either dialog ends here, with result still null.
            return false;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldTextListProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// Null shows as empty text; other text is trimmed.
        /// </summary>
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(string v) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.AdjustFont = true;
            p.Text = v == null ? "" : v.Trim();
            return p;
        }
        /// <summary>
        /// The stored value is a packed object list (byte[]). This returns the entry at index as a
        /// string, or null when value is not a byte array, unpacks to null, or has no entry at
        /// index.
        /// </summary>
        private string getValue(object value, int index) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            return values == null || index < 0 || index >= values.Length ? null : CMN.Record.asString(values[index]);
        }
        /// <summary>
        /// Writes newValue into slot index and returns a newly packed array. Missing slots are
        /// padded with empty strings, so for the list ["a"], index 2 and "c" the result is ["a",
        /// "", "c"]. A non-string newValue is stored as null. index must not be negative.
        /// </summary>
        private object setValue(object value, object newValue, int index) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            List<object> L = values == null ? new List<object>() : new List<object>(values);
            while (L.Count <= index) L.Add("");
            L[index] = newValue as string;
            return CMN.Utils.PackTypeObjectList(L.ToArray());
        }
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            return DisplayFieldOnForm(getValue(value, index));
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            string str = getValue(value, index);
            return str;
        }
        /// <summary>
        /// Acts only in multiline mode. It reads the slot at index from the suggested value and
        /// writes it into the old list, so the old list is kept except for that slot. A missing
        /// suggested slot is written as null.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            if (!multiline) return old;
            string str = getValue(value, index);
            return setValue(old, str, index);
        }
        /// <summary>
        /// Edits only the slot at index, with field.Multi choosing the dialog. On OK the whole list
        /// is repacked with that slot replaced; on cancel result stays null.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            string item = getValue(value, index);
            if (item == null) item = "";
            if (!field.Multi) {
                Utils.Dialog.AskText dlg = new Utils.Dialog.AskText();
                dlg.Value = item;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    result = setValue(value, dlg.Value, index);
                    return true;
                }
            }
            else {
                Utils.Dialog.AskLongText dlg = new Utils.Dialog.AskLongText(item);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    result = setValue(value, dlg.Value, index);
                    return true;
                }
            }
            return false;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldRadioProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// Draws an X only for the selected option and returns null otherwise.
        /// </summary>
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(bool value) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            if (value) {
                p.Text = "X";
                return p;
            }
            return null;
        }
        /// <summary>
        /// The stored value is one number: the 1-based position of the selected option, or 0 or
        /// null for none. This tests whether option index is the selected one. A non-null value
        /// must be convertible by Convert.ToInt32.
        /// </summary>
        private bool getValue(object value, int index) {
            int v = value == null ? 0 : Convert.ToInt32(value);
            return v == index + 1;
        }
        /// <summary>
        /// Selecting option index returns index+1. Clearing it returns 0 only if index was the
        /// selected option; otherwise the other selection is kept. With value 3, clearing index 1
        /// returns 3, while clearing index 2 returns 0.
        /// </summary>
        private int setValue(object value, bool newValue, int index) {
            int v = value == null ? 0 : Convert.ToInt32(value);
            if (newValue) return index + 1;
            else if (v == index + 1) return 0;
            return v;
        }
        /// <summary>
        /// Toggles this option and always reports a change. With value 2, clicking index 1 clears
        /// the value to 0, and clicking index 0 selects it as 1.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            bool chk = getValue(value, index);
            result = setValue(value, !chk, index);
            return true;
        }
        /// <summary>
        /// Starts from the suggested value and gives this option the state it has in old. If old
        /// selects index, the result selects it. If not, the suggested choice stays unless it was
        /// this same option.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
           bool chk = getValue(old, index);
           return setValue(value, chk, index);
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            bool chk = getValue(value, index);
            return chk ? "Checked" : "Unchecked";
        }

        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            bool chk = getValue(value, index);
            return DisplayFieldOnForm(chk);
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldStringProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// Converts the part with CMN.Record.asString and trims it for display.
        /// </summary>
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(object value) {
            string str = CMN.Record.asString(value);
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.AdjustFont = true;
            p.Text = str.Trim();
            return p;
        }
        /// <summary>
        /// In multiline mode field.Split divides the stored string into parts and index picks one;
        /// otherwise the whole string is part 0. An index past the parts returns null, so a
        /// one-line field draws nothing for any index above 0.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            string str = CMN.Record.asString(value);
            string[] strs = multiline ? field.Split(str) : new string[] { str };
            return index >= strs.Length ? null : DisplayFieldOnForm(strs[index]);
        }
        /// <summary>
        /// Chooses the part the same way as display, but returns it untrimmed, and an index past
        /// the parts gives "".
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            string str = CMN.Record.asString(value);
            string[] strs = !multiline ? new string[] { str } : field.Split(str);
            return index >= strs.Length ? "" : strs[index];
        }
        /// <summary>
        /// In multiline mode this keeps the suggested parts, puts back the old part at index and
        /// rejoins them with field.Join. For example, old parts [a, b], suggested parts [x, y] and
        /// index 1 give [x, b] before joining. If either side lacks a part at index, or the field
        /// is one-line, old is returned unchanged.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            if (!multiline) return old;
            string[] olds = field.Split(CMN.Record.asString(old));
            string[] news = field.Split(CMN.Record.asString(value));
            if (olds.Length > index && news.Length > index) {
                news[index] = olds[index];
                return field.Join(news);
            }
            return old;
        }
        /// <summary>
        /// Edits one part and rejoins all parts with field.Join. In multiline mode missing parts
        /// are padded with empty strings, so editing part 3 of a two-part value gives four parts
        /// with the new text last. In one-line mode only index 0 can be edited; any other index
        /// returns false.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            string str = CMN.Record.asString(value);
            string[] strs = !multiline ? new string[] { str } : field.Split(str);
            if (multiline && index >= strs.Length) {
                List<string> arr = new List<string>(field.Split(str));
                while (arr.Count <= index) arr.Add("");
                strs = arr.ToArray();
            }
            if (index >= strs.Length) return false;
            // field.Multi chooses the long-text dialog. With either dialog, cancel returns false
            // and leaves result null.
            if (!field.Multi) {
                Utils.Dialog.AskText dlg = new Utils.Dialog.AskText();
                dlg.Value = strs[index];
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    strs[index] = dlg.Value;
                    result = field.Join(strs);
                    return true;
                }
            }
            else {
                Utils.Dialog.AskLongText dlg = new Utils.Dialog.AskLongText(strs[index]);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    strs[index] = dlg.Value;
                    result = field.Join(strs);
                    return true;
                }
            }
            return false;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldDateProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// Formats the date with DTime.ToMMddyyyy and "/" as separator, centred in the cell. index
        /// and multiline are ignored.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            p.Text = DTime.ToMMddyyyy(CMN.Record.asDate(value), "/");
            return p;
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return DTime.ToMMddyyyy(CMN.Record.asDate(value), "/");
        }
        /// <summary>
        /// A field that is not Required lets the dialog accept an empty date. On OK the dialog's
        /// date becomes the result; on cancel result is null and false is returned.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            Utils.Dialog.AskDate dlg = new Utils.Dialog.AskDate();
            dlg.Date = CMN.Record.asDate(value);
            if (!field.Required) dlg.UseEmpty = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                result = dlg.Date;
                return true;
            }
            result = null;
            return false;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldCheckProcessor : DocTypeFieldProcessor {
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(bool value) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            if (value) {
                p.Text = "X";
                return p;
            }
            return null;
        }
        /// <summary>
        /// The value is a packed list with one flag for each index. A missing list or slot reads as
        /// unchecked.
        /// </summary>
        private bool getValue(object value, int index) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            return values == null || index < 0 || index >= values.Length ? false : CMN.Record.asBool(values[index]);
        }
        /// <summary>
        /// Sets slot index to 1 or 0, pads missing slots with 0, and repacks. Checking index 2 of
        /// an empty value gives [0, 0, 1].
        /// </summary>
        private object setValue(object value, bool newValue, int index) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            List<object> L = values == null ? new List<object>() : new List<object>(values);
            while (L.Count <= index) L.Add(0);
            L[index] = newValue ? 1 : 0;
            return CMN.Utils.PackTypeObjectList(L.ToArray());
        }
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            return DisplayFieldOnForm(getValue(value, index));
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            bool chk = getValue(value, index);
            return chk ? "Checked" : "Unchecked";
        }
        /// <summary>
        /// Toggles only slot index and always reports a change. With no ApplySuggestedValue
        /// override, a suggestion leaves the old value as it is.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            bool chk = getValue(value, index);
            result = setValue(value, !chk, index);
            return true;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldBooleanProcessor : DocTypeFieldProcessor {
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(bool value) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            if (value) {
                p.Text = "X";
                return p;
            }
            return null;
        }
        /// <summary>
        /// The whole value is one flag, and index is ignored.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            return DisplayFieldOnForm(CMN.Record.asBool(value));
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return CMN.Record.asBool(value) ? "Checked" : "Unchecked";
        }
        /// <summary>
        /// Toggles the whole value, stores it as the int 1 or 0, and always reports a change.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = CMN.Record.asBool(value) ? 0 : 1;
            return true;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldBoolProcessor : DocTypeFieldProcessor {
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(object value) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            if (CMN.Record.asBool(value)) {
                p.Text = "X";
                return p;
            }
            return null;
        }
        /// <summary>
        /// Display reads the flag at index with asCheckListValue and passes it on as 1 or 0. The
        /// message and the edit below read the whole value with asBool instead.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            return DisplayFieldOnForm(CMN.Record.asCheckListValue(value, index) ? 1 : 0);
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return CMN.Record.asBool(value) ? "Checked" : "Unchecked";
        }
        /// <summary>
        /// Toggles the whole value to the int 1 or 0, whatever index is.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = CMN.Record.asBool(value) ? 0 : 1;
            return true;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldCheckListProcessor : DocTypeFieldProcessor {
        private Common.Report.Tool3.Primitive DisplayFieldOnForm(object value) {
            var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
            p.XCentralize = true;
            p.YCentralize = true;
            p.AdjustFont = true;
            if (CMN.Record.asBool(value)) {
                p.Text = "X";
                return p;
            }
            return null;
        }
        /// <summary>
        /// The value is read as a check list, and asCheckListValue picks entry index from it.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            return DisplayFieldOnForm(CMN.Record.asCheckListValue(value, index));
        }
        /// <summary>
        /// An unchecked entry gives "" here, not "Unchecked".
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return CMN.Record.asCheckListValue(value, index) ? "Checked" : "";
        }
        /// <summary>
        /// Starts from the suggested value as a string and gives entry index the state it has in
        /// old. Every other entry follows the suggestion.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            return CMN.Record.addCheckListValue(CMN.Record.asString(value), index, CMN.Record.asCheckListValue(old, index));
        }
        /// <summary>
        /// Flips entry index in the current string and always reports a change.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            bool chk = CMN.Record.asCheckListValue(value, index);
            result = CMN.Record.addCheckListValue(CMN.Record.asString(value), index, !chk);
            return true;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldRadioListProcessor : DocTypeFieldCheckListProcessor {
        /// <summary>
        /// Builds a string of '0' characters as long as the current value, then sets only entry
        /// index, so every other entry is cleared. Clicking the checked entry flips it off and
        /// leaves none set. Display and message come from the check list processor.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            bool chk = CMN.Record.asCheckListValue(value, index);
            result = CMN.Record.addCheckListValue(new string('0', CMN.Record.asString(value).Length), index, !chk);
            return true;
        }
        /// <summary>
        /// Uses the same zeroed base, sized by the suggested value, with entry index taken from
        /// old. The suggestion's own choice is dropped.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            return CMN.Record.addCheckListValue(new string('0', CMN.Record.asString(value).Length), index, CMN.Record.asCheckListValue(old, index));
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldSignatureProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// On OK this stores one string: the signature text, a comma, and DTime.ToTimeUID of the
        /// current time. On cancel it returns false with result null. The previous value is not
        /// read.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            Utils.Dialog.AskSignature dlg = new Utils.Dialog.AskSignature();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                result = dlg.Signature + "," + DTime.ToTimeUID(DTime.Now);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns null whatever the old and suggested values are, so applying a suggestion clears
        /// the signature.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            return null;
        }
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            return "";
        }
        /// <summary>
        /// Splits the stored string on commas. Index 0 draws the signature image that SignPad.Load
        /// builds from the first part, and index 1 draws the time from the second part as text. Any
        /// other index, a null value, a failed load or a missing time part returns null.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            string[] strs = value == null ? null : (value as string).Split(',');
            if (strs != null) {
                if (index == 0) {
                    var sig = SignPad.Load(strs[0]);
                    if (sig != null) {
                        var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Image);
                        p.AdjustImage = false;
                        p.Image = sig;
                        return p;
                    }
                }
                else if (index == 1 && strs.Length > 1) {
                    // Put date text
                    var p = new Common.Report.Tool3.Primitive(Common.Report.Tool3.Primitive.Types.Text);
                    p.XCentralize = true;
                    p.YCentralize = true;
                    p.AdjustFont = true;
                    p.Text = DTime.ToMMddyyyyHHmmSS(DTime.FromTimeUID(strs[1]), "/");
                    return p;
                }
            }
            return null;
        }
    }
    //-------------------------------------------------------------------------
    public class DocTypeFieldRecordProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// The value is a packed list with one entry for each entry of field.Subset, and index
        /// picks the sub-field. That sub-field's own processor draws the entry, with index 0 in
        /// one-line mode. A list longer than Subset, or no entry at index, returns null.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            if (values == null || index >= values.Length || values.Length > field.Subset.Length) return null;
            return DocTypeFieldProcessor.Processor(field.Subset[index].Type).DisplayFieldOnForm(field.Subset[index], values[index], 0, false);
        }
        /// <summary>
        /// Runs the same checks and hands off the same way as display; a failed check returns null.
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            if (values == null || index >= values.Length || values.Length > field.Subset.Length) return null;
            return DocTypeFieldProcessor.Processor(field.Subset[index].Type).SuggestFieldMessage(field.Subset[index], values[index], 0, false);
        }
        /// <summary>
        /// Builds a record of Subset.Length entries from the suggested list, left all null when
        /// that list is missing or longer than Subset. Entry index is then replaced by the
        /// sub-field processor's merge of the old and suggested entries. The old entry is used only
        /// when the old list has exactly Subset.Length entries, but a suggested list of any length
        /// up to Subset is accepted. index must be below Subset.Length.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            object[] ovalues = CMN.Utils.UnpackTypeObjectList(old as byte[]);
            object[] nvalues = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            object o = ovalues == null || index >= ovalues.Length || ovalues.Length != field.Subset.Length ? null : ovalues[index];
            object n = nvalues == null || index >= nvalues.Length || nvalues.Length > field.Subset.Length ? null : nvalues[index];
            object[] record = new object[field.Subset.Length];
            if (nvalues != null && nvalues.Length <= record.Length) nvalues.CopyTo(record, 0);
            record[index] = DocTypeFieldProcessor.Processor(field.Subset[index].Type).ApplySuggestedValue(field.Subset[index], o, n, 0, false);
            return CMN.Utils.PackTypeObjectList(record);
        }
        /// <summary>
        /// Edits entry index through the sub-field's processor, with no context factory and in
        /// one-line mode. When that edit reports a change, the result is a new list of
        /// Subset.Length entries: the existing entries in order, padded with null, with entry index
        /// replaced. If the stored list is longer than Subset, the sub-field starts from null and
        /// only the first Subset.Length entries are kept.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            object[] olds = CMN.Utils.UnpackTypeObjectList(result as byte[]);
            object[] nvalues = new object[field.Subset.Length];
            if (olds != null && olds.Length != 0) {
                for(int i = 0; i < olds.Length; i++) nvalues[i] = olds[i];
            }
            object v = values == null || index >= values.Length || values.Length > field.Subset.Length ? null : values[index];
            object r = null;
            bool changed = DocTypeFieldProcessor.Processor(field.Subset[index].Type).EditField(field.Subset[index], v, 0, out r, false);
            if (changed) {
                for (int i = 0; i < nvalues.Length; i++) {
                    if (values != null && values.Length > i) nvalues[i] = values[i];
                }
                nvalues[index] = r;
                result = CMN.Utils.PackTypeObjectList(nvalues.ToArray());
            }
            return changed;
        }
    }

    //-------------------------------------------------------------------------
    public class DocTypeFieldTableProcessor : DocTypeFieldProcessor {
        /// <summary>
        /// Cells are stored as one packed list, row after row: Len rows of Subset.Length columns,
        /// and index % Subset.Length gives the column whose sub-field type draws the cell. With 3
        /// columns and Len 4 there are 12 cells, and index 7 is row 2, column 1, counting from 0. A
        /// non-positive Len, a list over 12 cells or no cell at index returns null. Subset must not
        /// be empty, or the modulo divides by zero.
        /// </summary>
        public override Common.Report.Tool3.Primitive DisplayFieldOnForm(DocTypeField field, object value, int index, bool multiline) {
            if (field.Len <= 0) return null;
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            int MAXCELLS = field.Len * field.Subset.Length;
            int offIndex = index % field.Subset.Length;
            if (values == null || index >= values.Length || values.Length > MAXCELLS) return null;

            return DocTypeFieldProcessor.Processor(field.Subset[offIndex].Type).DisplayFieldOnForm(field.Subset[offIndex], values[index], 0, false);
        }
        /// <summary>
        /// Looks up the cell the same way as display; every failed check returns null.
        /// </summary>
        public override string SuggestFieldMessage(DocTypeField field, object value, int index, bool multiline) {
            if (field.Len <= 0) return null;
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            int MAXCELLS = field.Len * field.Subset.Length;
            int offIndex = index % field.Subset.Length;
            if (values == null || index >= values.Length || values.Length > MAXCELLS) return null;
            return DocTypeFieldProcessor.Processor(field.Subset[offIndex].Type).SuggestFieldMessage(field.Subset[offIndex], values[index], 0, false);
        }
        /// <summary>
        /// Returns a full grid of Len × Subset.Length cells. The suggested cells are copied in when
        /// their count fits, and cell index gets the column processor's merge of the old and
        /// suggested cells. Unlike the record processor, an old list of any size up to the grid is
        /// accepted. index must be below the grid size.
        /// </summary>
        public override object ApplySuggestedValue(DocTypeField field, object old, object value, int index, bool multiline) {
            if (field.Len <= 0) return null;
            object[] ovalues = CMN.Utils.UnpackTypeObjectList(old as byte[]);
            object[] nvalues = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            int MAXCELLS = field.Len * field.Subset.Length;
            int offIndex = index % field.Subset.Length;
            object o = ovalues == null || index >= ovalues.Length || ovalues.Length > MAXCELLS ? null : ovalues[index];
            object n = nvalues == null || index >= nvalues.Length || nvalues.Length > MAXCELLS ? null : nvalues[index];
            object[] cells = new object[MAXCELLS];
            if (nvalues != null && nvalues.Length <= MAXCELLS) nvalues.CopyTo(cells, 0);
            cells[index] = DocTypeFieldProcessor.Processor(field.Subset[offIndex].Type).ApplySuggestedValue(field.Subset[offIndex], o, n, 0, false);
            return CMN.Utils.PackTypeObjectList(cells);
        }
        /// <summary>
        /// Edits one cell through its column's processor, with no context factory and in one-line
        /// mode. A non-positive Len returns false before any dialog opens. A change gives a
        /// full-size grid of the existing cells, padded with null, with the edited cell replaced.
        /// </summary>
        public override bool EditField(DocTypeField field, object value, int index, out object result, bool multiline, ContextInformation.Factory contextFactory) {
            result = null;
            if (field.Len <= 0) return false;
            int MAXCELLS = field.Len * field.Subset.Length;
            int offIndex = index % field.Subset.Length;
            object[] values = CMN.Utils.UnpackTypeObjectList(value as byte[]);
            object[] olds = CMN.Utils.UnpackTypeObjectList(result as byte[]);
            object[] nvalues = new object[MAXCELLS];
            if (olds != null && olds.Length != 0) {
                for(int i = 0; i < olds.Length; i++) nvalues[i] = olds[i];
            }
            object v = values == null || index >= values.Length || values.Length > MAXCELLS ? null : values[index];
            object r = null;
            bool changed = DocTypeFieldProcessor.Processor(field.Subset[offIndex].Type).EditField(field.Subset[offIndex], v, 0, out r, false);
            if (changed) {
                for (int i = 0; i < nvalues.Length; i++) {
                    if (values != null && values.Length > i) nvalues[i] = values[i];
                }
                nvalues[index] = r;
                result = CMN.Utils.PackTypeObjectList(nvalues.ToArray());
            }
            return changed;
        }
    }
}
