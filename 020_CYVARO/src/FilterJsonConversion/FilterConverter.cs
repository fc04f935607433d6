using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Documents;

namespace FilterJsonConversion{class FilterConverter{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public static string SerializeRows(Newtonsoft.Json.Linq.JToken source){System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject>rows=
new System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject>();try{foreach(Newtonsoft.Json.Linq.JToken row in(System.Collections.Generic.IEnumerable
<Newtonsoft.Json.Linq.JToken>)source){Newtonsoft.Json.Linq.JObject record=new Newtonsoft.Json.Linq.JObject();if(((object)row[(object)Resources2.StringTable.GetString
(Convert.ToInt32("21346"))]).ToString()==Resources2.StringTable.GetString(Convert.ToInt32("27860"))){record.Add(Resources2.StringTable.GetString(Convert.ToInt32("1184")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(6886
));}else{record.Add(Resources2.StringTable.GetString(6424),row[(object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))])
;}if((object)row[(object)Resources2.StringTable.GetString(Convert.ToInt32("20982"))]!=null){record.Add(Resources2.StringTable.GetString(
Convert.ToInt32("20982")),row[(object)Resources2.StringTable.GetString(Convert.ToInt32("20982"))]);}if((object)row[(object)Resources2.StringTable.GetString(
Convert.ToInt32("19638"))]!=null){record.Add(Resources2.StringTable.GetString(Convert.ToInt32("19638")),row[(object)Resources2.StringTable.GetString(
Convert.ToInt32("19638"))]);}if((object)row[(object)Resources2.StringTable.GetString(Convert.ToInt32("6458"))]!=null){record.Add(Resources2.StringTable.GetString(
Convert.ToInt32("6458")),row[(object)Resources2.StringTable.GetString(Convert.ToInt32("6458"))]);}if((object)row[(object)Resources2.StringTable.GetString(
Convert.ToInt32("27870"))]!=null){foreach(Newtonsoft.Json.Linq.JToken condition in(System.Collections.Generic.IEnumerable<Newtonsoft.Json.Linq.JToken>)row[(object)Resources2.StringTable.GetString
(Convert.ToInt32("27870"))]){if((object)record.Property(((object)condition[(object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))]).ToString())==null){record.Add(((object)condition[(object
)Resources2.StringTable.GetString(Convert.ToInt32("9908"))]).ToString(),condition[(object)Resources2.StringTable.GetString(Convert.ToInt32("21312"))]);}}}if((object)row[(object)Resources2.StringTable.GetString(Convert.ToInt32("27884"))]!=null){foreach(Newtonsoft.Json.Linq.JToken field in(System.Collections.Generic.IEnumerable<Newtonsoft.Json.Linq.JToken>)row[(object)Resources2.StringTable.GetString(Convert.ToInt32("27884"))])
{if((object)record.Property(((object)field[(object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))]).ToString())==null){if(!(((object)field[(object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))]).ToString()==Resources2.StringTable.GetString(Convert.ToInt32("7476")))){break;}record.Add(((object)field[(object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))]).ToString(),field[(object)Resources2.StringTable.GetString(Convert.ToInt32("21312"))])
;}}}rows.Add(record);}}catch(Errors.CommandException ex){CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error((object)(Resources2.StringTable.GetString(Convert.ToInt32("27080"))+ex.Message));}return CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.JsonByNewtonJson(rows);}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public static Newtonsoft.Json.Linq.JToken BuildFilters(string json,string compareMode=
"equal"){Newtonsoft.Json.Linq.JArray filters=new Newtonsoft.Json.Linq.JArray();if(!string.IsNullOrEmpty(json)){foreach(Newtonsoft.Json.Linq.JToken item in(Newtonsoft.Json.Linq.JToken)
(object)CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.JsonDesByNewtonJson(json)){Newtonsoft.Json.Linq.JObject filter=new Newtonsoft.Json.Linq.JObject();if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("1184")))!=null){filter.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27910")));filter.Add(Resources2.StringTable.GetString(Convert.ToInt32("21346")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27860")));}else{filter.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)item.Value<string>(Resources2.StringTable.GetString(Convert.ToInt32("6424"))).ToString());filter.Add(Resources2.StringTable.GetString(Convert.ToInt32("21346")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("250")));}filter.Add(Resources2.StringTable.GetString(Convert.ToInt32("27884")),BuildFields(item));filter.Add(Resources2.StringTable.GetString
(Convert.ToInt32("27870")),BuildConditions(item,compareMode));filters.Add((Newtonsoft.Json.Linq.JToken)filter);}}return filters;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private static Newtonsoft.Json.Linq.JToken BuildConditions(
Newtonsoft.Json.Linq.JToken item,string compareMode="equal"){Newtonsoft.Json.Linq.JObject condition;Newtonsoft.Json.Linq.JArray conditions=new Newtonsoft.Json.Linq.JArray();if(item.Value<string
>((object)Resources2.StringTable.GetString(Convert.ToInt32("19638")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("19638")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)
item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("19638"))));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)
Resources2.StringTable.GetString(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("7462")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("7462")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)
item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("7462"))));if(compareMode==Resources2.StringTable.GetString
(Convert.ToInt32("27938"))){condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));}else if(compareMode==Resources2.StringTable.GetString(Convert.ToInt32("27952"))){condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27952")));}conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value
<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("7476")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),
(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("7476")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)
item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("7476"))));if(compareMode==Resources2.StringTable.GetString
(Convert.ToInt32("27938"))){condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));}else if(compareMode==Resources2.StringTable.GetString(Convert.ToInt32("27952"))){condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27952")));}conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value
<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6442")))!=null&&item.Value<string>((object)Resources2.StringTable.GetString(
Convert.ToInt32("20024")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken
)Resources2.StringTable.GetString(Convert.ToInt32("20024")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken
)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("20024"))));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken
)Resources2.StringTable.GetString(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}else{if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("6442")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("6442")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6442"))));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27938")));conditions.Add((
Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("20024")))!=null){condition=
new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable
.GetString(Convert.ToInt32("20024")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("20024"))));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27952")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("21346")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("21346")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("21346"))));
// Key 21346 becomes a condition with the fixed operator from entry 27938, whatever compareMode is.
// This keeps the item's own 21346 value. The filter-level property under the same key, set in
// BuildFilters, holds only entry 27860 or entry 250, and that filter-level copy is the one
// SerializeRows compares to choose a row's shape.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32
("27970")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken
)Resources2.StringTable.GetString(Convert.ToInt32("27970")));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(
Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("27970"))).Replace(Resources2.StringTable.GetString(Convert.ToInt32("3106")),Resources2.StringTable.GetString(Convert.ToInt32("8126"))));condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(
Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27984")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}
// Key 6458 is one of three conditions, with 7462 and 7476, whose operator follows compareMode
// instead of being fixed. When flattening, SerializeRows copies a top-level 6458 property into the
// row before it reads conditions. If one exists, this 6458 condition is then passed over by the
// duplicate-name check.
if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6458")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(
Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("6458")));condition
.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6458"))));
// compareMode is matched by exact, case-sensitive string equality against entries 27938 and 27952,
// and only those two values set an operator. Any other mode, including the default literal "equal"
// unless it equals one of those entries, leaves this condition with just its name and value, and
// it is still appended below.
if(compareMode==Resources2.StringTable.GetString(Convert.ToInt32("27938"))){condition.Add(Resources2.StringTable.GetString(Convert.ToInt32
("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27938")));}else if(compareMode==Resources2.StringTable.GetString
(Convert.ToInt32("27952"))){condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27952")));}conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("28002")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28002")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28002"))));
// Keys 28002, 9908, 28012, 21312, 28024, 6558 and 28040 all follow this pattern: a non-null value
// gives a condition with the fixed operator from entry 27938. A missing key or a JSON null makes
// Value<string> return null, so nothing is added. An empty string is not null and still yields a
// condition.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("9908")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("9908")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))));
// For this key, entry 9908 is both the condition's name and the key that holds names, so the
// object stores the literal entry under 9908 and the item's 9908 value under 21312. This is
// separate from the filter-level 9908 property, which BuildFilters fills from the item's 6424
// value or from entry 27910.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("28012")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28012")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28012"))));
// No value is parsed or range-checked here. Value<string> converts a scalar token to its text, so
// a JSON number such as 5 is stored as the string "5" in the condition.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("21312")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("21312")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("21312"))));
// Key 21312 is also the property that holds the value in every condition and field object. For
// this entry, the object therefore stores the literal 21312 under the name key and the item's
// 21312 value under the same 21312 key. SerializeRows reads that 21312 property back as the value
// of each condition and field.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("28024")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28024")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28024"))));
// Conditions are built without regard to fields, so a key checked by both helpers, such as 28024,
// appears in both arrays with the same value. When flattened, the condition copy is kept, because
// SerializeRows reads conditions before fields and skips names already in the row.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("6558")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("6558")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6558"))));
// Each optional key is tested with its own if, not else-if. An item carrying every checked key
// therefore gives fourteen conditions: thirteen from single keys plus one from the 6442/20024
// pair, which yields a single condition whether one or both of those keys are present.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("28040")))!=null){condition=new Newtonsoft.Json.Linq.JObject();condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28040")));condition.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28040"))));
// The array is returned even when empty: an item with none of the checked keys gives [] and
// BuildFilters stores it unchanged. BuildFields, which follows, runs a similar scan but writes
// only name/value pairs with no operator. It also checks key 19768, which has no condition, and it
// does not check 19638 or 7462.
condition.Add(Resources2.StringTable.GetString(Convert.ToInt32("27920")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("27938")));conditions.Add((Newtonsoft.Json.Linq.JToken)condition);}return conditions;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private static Newtonsoft.Json.Linq.JToken BuildFields(Newtonsoft.Json.Linq.JToken item){Newtonsoft.Json.Linq.JObject field;Newtonsoft.Json.Linq.JArray fields=new Newtonsoft.Json.Linq.JArray();if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("7476")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("7476")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("7476"))));fields.Add(
(Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28002")))!=null){field=new Newtonsoft.Json.Linq.JObject
();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28002")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28002"))));
// Here 6442 and 20024 are independent, and each present key gets its own field. In
// BuildConditions, the same two keys together yield only a 20024 condition with operator 27938.
// For example, an item with 6442 "a" and 20024 "b" gets two fields but one condition, whose value
// is "b".
fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6442")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("6442")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("6442"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("9908")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("9908")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("9908"))));
// Field order comes from this fixed sequence of checks, not from the item's property order. An
// item that lists 28012 before 9908 still gets the 9908 field first.
fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28012")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("28012")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("28012"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("27970")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("27970")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("27970"))));
// The 27970 value is stored here as read. Its condition instead has every occurrence of entry 3106
// replaced with entry 8126 and uses operator 27984, so the two arrays can hold different strings
// for the same key.
fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("20024")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("20024")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("20024"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("21346")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("21346")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("21346"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString
(Convert.ToInt32("21312")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("21312")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("21312"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28024")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("28024")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("28024"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("6558")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("6558")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6558"))));
// Fields carry no operator and do not depend on compareMode, so 6458 always appears here as a
// plain name and value pair, even when its condition has no operator at all.
fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("6458")))!=null)
{field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString
(Convert.ToInt32("6458")));field.Add(Resources2.StringTable.GetString(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("6458"))));fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)
Resources2.StringTable.GetString(Convert.ToInt32("28040")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("28040")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("28040"))));
// Key 19768 is checked only in BuildFields. An item that carries it gets a field but no matching
// condition.
fields.Add((Newtonsoft.Json.Linq.JToken)field);}if(item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("19768")))!=null){field=new Newtonsoft.Json.Linq.JObject();field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("9908")),(Newtonsoft.Json.Linq.JToken)Resources2.StringTable.GetString(Convert.ToInt32("19768")));field.Add(Resources2.StringTable.GetString
(Convert.ToInt32("21312")),(Newtonsoft.Json.Linq.JToken)item.Value<string>((object)Resources2.StringTable.GetString(Convert.ToInt32("19768"))));
// The array is returned even when no key matched, so BuildFilters always stores an array, possibly
// empty, under the filter's 27884 key. For an empty one, SerializeRows' non-null check on that key
// passes and its loop runs zero times.
fields.Add((Newtonsoft.Json.Linq.JToken)field);}return fields;}}}
