/*
 * Fills a template by replacing each span between "<#" and "#>" with a value looked up from
 * registered objects. AddObject groups objects under a prefix. Parse walks the template and calls
 * Resolve for each placeholder. Resolve tries the prefixed group, then the unprefixed group, and
 * finally lets ResolvePlaceholder subscribers see and replace the result. Objects must be added
 * before Parse for their values to appear.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MisaZo.Types {
    public class TemplateParser {
        private const string PlaceHolderStartMarker = "<#";
        private const string PlaceHolderEndMarker = "#>";

        Dictionary<string, List<object>> _objects = new Dictionary<string, List<object>>();

        public string Parse(string template) {
            return DoParse(template);
        }

        public void AddObject(object obj, string prefix) {
            // A null prefix is stored as "", the group that Resolve falls back to for every
            // placeholder.
            if (prefix == null) prefix = "";
            if (!_objects.ContainsKey(prefix)) {
                _objects[prefix] = new List<object>();
            }

            _objects[prefix].Add(obj);
        }

        protected virtual string Resolve(string placeHolder) {
            string result = null;

            // Only the text before the first dot is the prefix: "user.Address.City" looks in group
            // "user" with the path "Address.City".
            var idx = placeHolder.IndexOf(".");
            if (idx != -1) {
                var prefix = placeHolder.Substring(0, idx);

                if (_objects.ContainsKey(prefix)) {
                    result = TryEvalPlaceholder(_objects[prefix], placeHolder.Substring(idx+1));
                }
            }
            
            if(result == null) {
                if (_objects.ContainsKey("")) {
                    result = TryEvalPlaceholder(_objects[""], placeHolder);
                }
            }

            // Subscribers run after the lookup and see the found value, or null, in Result;
            // whatever Result holds afterwards is returned.
            var arg = new ResolvePlaceholderEventArgs(placeHolder);
            arg.Result = result;
            OnResolvePlaceholder(arg);

            return arg.Result;
        }

        private string TryEvalPlaceholder(List<object> list, string placeholder) {
            // Objects are tried in the order they were added. One whose Eval throws is skipped,
            // but the first that evaluates without throwing decides the result, even when it
            // yields null.
            foreach (var obj in list) {
                try {
                    var value = obj.Eval(placeholder);

                    if (value != null)
                        return value.ToString();

                    return null;
                }
                catch {
                }
            }
            return null;
        }

        protected string DoParse(string template) {
            StringBuilder builder = new StringBuilder();
            String placeholder;
            Int32 start, idx;
            Int32 copyPos = 0;
            Int32 pos = 0;
            while (pos < template.Length) {
                // For "Hi <#user.Name#>!" the marker is found at 3 and the placeholder spans 5 to
                // 14, giving "user.Name". "Hi " is copied, and copyPos moves to 16, where no
                // further marker is found.
                pos = template.IndexOf(PlaceHolderStartMarker, copyPos);
                if (pos == -1) {
                    break;
                }

                start = pos + PlaceHolderStartMarker.Length;
                idx = template.IndexOf(PlaceHolderEndMarker, start);
                // A "<#" with no closing "#>" ends the scan; it and everything after it are copied
                // as they stand by the final Append.
                if (idx == -1) {
                    break;
                }

                placeholder = template.Substring(start, idx - start);
                builder.Append(template.Substring(copyPos, pos - copyPos));
                builder.Append(Resolve(placeholder));
                copyPos = idx + PlaceHolderEndMarker.Length;
            }

            builder.Append(template.Substring(copyPos, template.Length - copyPos));

            return builder.ToString();
        }

        public event ResolvePlaceholderEventHandler ResolvePlaceholder;

        protected virtual void OnResolvePlaceholder(ResolvePlaceholderEventArgs e) {
            if (this.ResolvePlaceholder != null)
                this.ResolvePlaceholder(this, e);
        }
    }

    public class ResolvePlaceholderEventArgs : EventArgs {
        string _placeholder;
        public ResolvePlaceholderEventArgs(string placeholder) {
            _placeholder = placeholder;
        }

        public string Placeholder {
            get { return _placeholder; }
        }

        public string Result { get; set; }
    }
}
