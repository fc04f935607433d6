/*
 * Builds a JSON description of where one element sits in an MSHTML page so that it can be located
 * again later. BuildPath first calls StampElement to write a millisecond timestamp attribute onto
 * the element and its ancestors. It then climbs from the element toward the html root. At each
 * level it produces a tag path and one step giving the element's position among visible same-tag
 * siblings, identified by that stamp. FindParentId supplies the nearest ancestor id, which is
 * attached to that ancestor's step.
 */
using MSHTML;
using Newtonsoft.Json.Linq;
using System;

namespace App.Caching
{
    class PageCache
    {
        public IHTMLElement Element;
        public IHTMLDocument2 Document;
        /// <summary>
        /// When true, BuildPath still stamps the element but returns only the operation flag with
        /// empty steps.
        /// </summary>
        public bool IsTextEdit;

        public PageCache(IHTMLDocument2 document, IHTMLElement element)
        {
            this.Element = element;
            this.Document = document;
            // The constructor also publishes the document to static fields, so the most recently
            // built cache decides what those shared fields hold.
            CYVARO.RPA.IE.GobalWebBrowser.ghtmlDoc2 = document;
            CYVARO.RPA.IE.GobalWebBrowser.ghtmlDoc = document as HTMLDocument;
        }

        /// <summary>
        /// The do-while always stamps the given element, then each ancestor until the parent is
        /// null or is the html element, which is never stamped unless it was passed in.
        /// </summary>
        public void StampElement(IHTMLElement element, long stamp)
        {
            IHTMLElement current = element;
            do
            {
                current.setAttribute("__ia_ele_id", stamp);
                current = current.parentElement;
            } while (current != null && current.tagName.ToLower() != "html");
        }

        /// <summary>
        /// Returns the id of the nearest ancestor below html whose id is non-null, or an empty
        /// string when none is found; an ancestor whose id is an empty string also stops the search
        /// with an empty result.
        /// </summary>
        public string FindParentId(IHTMLElement element)
        {
            string id = "";
            IHTMLElement current = element.parentElement;
            while (id == ""
                && current != null
                && current.tagName.ToLower() != "html")
            {
                if (current.id != null)
                {
                    id = current.id;
                    break;
                }
                current = current.parentElement;
            }
            return id;
        }

        public JObject BuildPath()
        {
            // Milliseconds since the Unix epoch; the text form becomes both the stamp to match and
            // the returned operationFlag.
            TimeSpan elapsed = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            long timestamp = Convert.ToInt64(elapsed.TotalMilliseconds);
            string timestampText = Convert.ToInt64(elapsed.TotalMilliseconds).ToString();
            // The stamp must be written before the walk, because each level finds its element by
            // comparing sibling stamps with timestampText.
            StampElement(Element, timestamp);
            if (this.IsTextEdit)
            {
                return new JObject()
                {
                    ["operationFlag"] = timestampText,
                    ["steps"] = "",
                };
            }
            JObject result = new JObject();
            string elementId = "";
            if (Element.id != null)
            {
                elementId = Element.id;
            }
            string parentId = FindParentId(Element);
            string currentParentId = "";
            IHTMLElement current = Element;
            IHTMLElement parent = current.parentElement;
            string path = "";
            JArray steps = new JArray();
            string caption = "";

            // A caption is taken only from a non-editable leaf element, so text aggregated from
            // children is never used.
            if (!Element.isTextEdit)
            {
                IHTMLElementCollection children = current.children;
                if (children != null && children.length > 0)
                {
                    caption = "";
                }
                else
                {
                    caption = Element.innerText;
                }
            }

            bool parentIdFound = false;
            bool applyParentId = false;

            // Example for body > div > span with span as Element: path grows "span", "div/span",
            // "body/div/span", and the walk stops once the parent is html. Steps are inserted at
            // the front, so they read top-down.
            while (parent != null)
            {
                string segment = "";
                segment = string.Format("{0}", current.tagName.ToLower());
                if (path.Length > 0)
                {
                    segment += "/";
                    segment += path;
                    path = segment;
                }
                else
                {
                    path = segment;
                }
                IHTMLElementCollection siblings = parent.children;
                if (siblings == null)
                {
                    break;
                }

                int index = -1;
                JObject step = new JObject();

                for (int i = 0; i < siblings.length; i++)
                {
                    IHTMLElement sibling = (object)siblings.item(i) as IHTMLElement;
                    if (sibling == null)
                    {
                        continue;
                    }
                    // Siblings whose bounding rectangle has zero size at or above and left of the
                    // origin are skipped and never counted in the index.
                    IHTMLRect rect = (sibling as IHTMLElement2).getBoundingClientRect();
                    if (rect.left <= 0 && rect.top <= 0 && rect.right - rect.left <= 0 && rect.bottom - rect.top <= 0)
                    {
                        continue;
                    }

                    // Index counts only visible siblings with the same tag, so a span is numbered
                    // among spans alone.
                    if (sibling.tagName.ToLower() != current.tagName.ToLower())
                    {
                        continue;
                    }
                    index += 1;
                    dynamic stamp = sibling.getAttribute("__ia_ele_id", 2);
                    // Only an element stamped by this call matches; if no visible same-tag sibling
                    // matches, the step for this level stays an empty object.
                    if (!(stamp is DBNull) && stamp != null && timestampText == stamp)
                    {
                        step["tagName"] = sibling.tagName.ToLower();
                        // Set on the previous level when its parent carried parentId, so the id
                        // lands on that ancestor's own step.
                        if (applyParentId)
                        {
                            step["id"] = parentId;
                            applyParentId = false;
                        }
                        // The first step built belongs to Element itself, so only it receives
                        // Element's id and caption.
                        if (steps.Count == 0)
                        {
                            if (elementId != "")
                            {
                                step["id"] = elementId;
                            }
                            if (!string.IsNullOrEmpty(caption))
                            {
                                // A 45-character caption becomes its first 30 characters plus
                                // "...", 33 in total.
                                if (caption.Length > 30)
                                {
                                    caption = caption.Substring(0, 30) + string.Format("...");
                                }
                                step["caption"] = caption;
                            }
                        }
                        step["index"] = index;
                        break;
                    }
                }

                // currentParentId follows the ids of the parents passed until the nearest
                // id-bearing ancestor is reached, after which parentIdFound freezes it.
                if (!parentIdFound && parent.id != null)
                {
                    currentParentId = parent.id;
                }
                if (parentId != "" && currentParentId == parentId && !parentIdFound)
                {
                    parentIdFound = true;
                    applyParentId = true;
                }
                steps.Insert(0, step);

                if (parent.tagName.ToLower() == "html")
                {
                    break;
                }
                current = parent;
                parent = current.parentElement;
            }
            result["operDesc"] = path;
            if (!string.IsNullOrEmpty(caption))
            {
                if (caption.Length > 30)
                {
                    caption = caption.Substring(0, 30) + string.Format("...");
                }
                result["caption"] = caption;
            }
            result["operationFlag"] = timestampText;
            result["steps"] = steps;

            return result;
        }
    }
}
