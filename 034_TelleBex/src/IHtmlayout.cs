using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using ZalnozaErp;

namespace TelleBex
{
  /// <summary>
  /// HtmlApi
  /// </summary>
  [ServiceContract(Name = "/")]
  interface IHtmlayout
  {
    #region 
    /// <summary>
    /// Operations in this contract go out over WebHttp. The POST operations below use the Wrapped
    /// body style, so a request body is one JSON object with a member per parameter, named exactly
    /// as the C# parameter, for example {"element": 123, "name": "id"}. Renaming a parameter
    /// therefore changes the wire name clients must send. Responses of those operations are wrapped
    /// in the same way around the HLResult. This GET operation has no parameters, so its
    /// RequestFormat reads nothing from the request. Its template "/" answers at the service base
    /// address itself.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    string DateTimeNow();
    /// <summary>
    /// The template variable {func} is bound by name to the parameter func and arrives as the raw
    /// string of that one path segment. A template variable that matches no parameter name stops
    /// the service from opening, so rename both together. The returned IntPtr and the IntPtr
    /// element or hwnd arguments of the operations below are plain numbers in JSON. Such a value
    /// only means something inside the process that produced it, passed back to this same service.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/{func}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    IntPtr GetFunctionPtr(string func);
    #endregion

     
    #region C++ Htmlayout Function
    /// <summary>
    /// 获取窗口的 HTML 源码
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="root"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetSource", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetSource(string selector, int root);

    /// <summary>
    /// 查找元素
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/FindElement", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutFindElement();

    /// <summary>
    /// 通过属性名获取属性值
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetAttributeByName", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetAttributeByName(IntPtr element, string name);

    /// <summary>
    /// 获取属性数量
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetAttributeCount", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetAttributeCount(IntPtr element);

    /// <summary>
    /// 获取子元素数量
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetChildrenCount", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetChildrenCount(IntPtr element);

    /// <summary>
    /// 通过 UID 获取元素
    /// </summary>
    /// <param name="hwnd"></param>
    /// <param name="uid"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementByUID", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementByUID(IntPtr hwnd, int uid);

    /// <summary>
    /// 获取元素的 HTML 源代码
    /// </summary>
    /// <param name="element"></param>
    /// <param name="outer"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementHtml", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementHtml(IntPtr element, bool outer);

    /// <summary>
    /// 获取元素内部文本
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementInnerText", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementInnerText(IntPtr element);

    /// <summary>
    /// 获取元素位置
    /// </summary>
    /// <param name="element"></param>
    /// <param name="areas"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementLocation", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementLocation(IntPtr element, int areas);

    /// <summary>
    /// 获取元素状态
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementState", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementState(IntPtr element);

    /// <summary>
    /// 获取元素文本
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementText", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementText(IntPtr element);

    /// <summary>
    /// 获取元素类型
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementType", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementType(IntPtr element);

    /// <summary>
    /// 获取元素的 UID
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementUID", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementUID(IntPtr element);

    /// <summary>
    /// 获取第 n 个属性
    /// </summary>
    /// <param name="element"></param>
    /// <param name="n"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetNthAttribute", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetNthAttribute(IntPtr element, int n);

    /// <summary>
    /// 获取第 n 个子元素
    /// </summary>
    /// <param name="element"></param>
    /// <param name="n"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetNthChild", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetNthChild(IntPtr element, int n);

    /// <summary>
    /// 获取父元素
    /// </summary>
    /// <param name="hwnd"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetParentElement", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetParentElement(IntPtr hwnd);

    /// <summary>
    /// 获取根元素
    /// </summary>
    /// <param name="hwnd"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetRootElement", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetRootElement(IntPtr hwnd);

    /// <summary>
    /// 隐藏 popup 元素
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/HidePopup", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutHidePopup(IntPtr element);

    /// <summary>
    /// 触发 DOM 事件
    /// </summary>
    /// <param name="element"></param>
    /// <param name="code"></param>
    /// <param name="source"></param>
    /// <param name="reason"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/PostEvent", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutPostEvent(IntPtr element, int code, IntPtr source, int reason);

    /// <summary>
    /// 触发 DOM 事件
    /// </summary>
    /// <param name="element"></param>
    /// <param name="code"></param>
    /// <param name="source"></param>
    /// <param name="reason"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/SendEvent", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutSendEvent(IntPtr element, int code, IntPtr source, int reason);

    /// <summary>
    /// 通过属性名设置属性
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/SetAttributeByName", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutSetAttributeByName(IntPtr element, string name, string value);

    /// <summary>
    /// 设置元素内部文本
    /// </summary>
    /// <param name="element"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/SetElementInnerText", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutSetElementInnerText(IntPtr element, string text);

    /// <summary>
    /// 显示popup元素
    /// </summary>
    /// <param name="hePopup"></param>
    /// <param name="element"></param>
    /// <param name="placement"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/ShowPopup", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutShowPopup(IntPtr hePopup, IntPtr element, int placement);

    /// <summary>
    /// 获取表单控件的值
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/ControlGetValue", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutControlGetValue(IntPtr element);

    /// <summary>
    /// 遍历符合条件的元素
    /// </summary>
    /// <param name="element"></param>
    /// <param name="field"></param>
    /// <param name="value"></param>
    /// <param name="depth"></param>
    /// <param name="dataBegin"></param>
    /// <param name="dataEnd"></param>
    /// <param name="template"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/VisitElements", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutVisitElements(string element, string field, string value, int depth, int dataBegin, int dataEnd, string template);
    /// <summary>
    /// 遍历元素路径
    /// </summary>
    /// <param name="hwnd"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementPath", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetPath(IntPtr hwnd, IntPtr element);

    /// <summary>
    /// 用选择器查找元素
    /// </summary>
    /// <param name="selector"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetElementBySelector", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult HTMLayoutGetElementBySelector(string selector);

    /// <summary>
    /// 获取完整表格内容
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="dataIndex"></param>
    /// <param name="count"></param>
    /// <param name="securityIndex"></param>
    /// <param name="template"></param>
    /// <param name="moveTime"></param>
    /// <param name="clickTime"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetTable", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult GetTable(string selector, int dataIndex, int count, int securityIndex, string template, int moveTime, int clickTime, int position);

    /// <summary>
    /// 获取表格数据
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="dataIndex"></param>
    /// <param name="count"></param>
    /// <param name="template"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetTableData", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult GetTableData(string selector, int dataIndex, int count, string template);

    /// <summary>
    /// 获取表格单元格
    /// </summary>
    /// <param name="table"></param>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetTableTD", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult GetTableTD(string table, int row, int column);
    /// <summary>
    /// 获取POPUP提示框
    /// </summary>
    /// <param name="format"></param>
    /// <param name="popupId"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/GetPopupInfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult GetPopupInfo(string format, string popupId);
    /// <summary>
    /// 点击菜单
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "/ClickMenu", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    HLResult ClickMenu(string selector, string name);
    #endregion
  }

}
