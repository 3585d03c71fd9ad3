/*
 * Holds one case's variables in a thread-safe collection and mirrors each added item into a
 * dictionary keyed by Tag key, so lookups by par1, par2 and tag name avoid scanning the list. The
 * tag-list constructor derives CaseName from a file path, then builds one variable per tag through
 * an overridable factory, skipping keys already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IS.Helper;
using IS.Core;

namespace IS.Communication
{
    public class Variables : ThreadSafeCollection<Variable>
    {
        public string CaseName { get; set; }

        private ThreadSafeDictionary<string, Variable> _cache = new ThreadSafeDictionary<string, Variable>();

        public Variables()
        {
        }

        public Variables(IEnumerable<Tag> tags, string _casename = "")
        {
            // Only the file name without extension is kept: "Plant.case" gives "Plant".
            CaseName = System.IO.Path.GetFileNameWithoutExtension(_casename);
            Init(tags);
        }

        internal virtual void Init(IEnumerable<Tag> tags)
        {
            try
            {
                foreach (var tag in tags)
                {
                    var item = GetNewVariableInstance().FromTag(tag);

                    item.casename = CaseName;

                    // Duplicates are found by scanning the collection, so the first tag with a
                    // given key wins and _cache.Add never sees a repeat.
                    if (this.Any(t => t.Key == item.Key))
                        continue;

                    Add(item);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and is only written out; variables added before it
                // stay in the collection.
                ex.WriteLine();
            }
        }

        /// <summary>
        /// Overridden by subclasses to create their own Variable type.
        /// </summary>
        internal virtual Variable GetNewVariableInstance()
        {
            return new Variable();
        }

        public virtual Variable GetVariable(string par1, string par2, string tag)
        {
            var tag_name = Tag.generateKey(par1, par2, tag);

            if (_cache.ContainsKey(tag_name))
                return _cache[tag_name];

            // Null marks an unknown key; callers must check for it.
            return null;
        }
        public virtual Variable GetVariable(string tag)
        {
            return GetVariable("", "", tag);
        }

        /// <summary>
        /// Adding through this method is what keeps _cache in step with the collection.
        /// </summary>
        public override void Add(Variable item)
        {
            base.Add(item);

            _cache.Add(item.Key, item);
        }

        public override void Dispose()
        {
            _cache.Clear();
            // After Dispose _cache is null, so later Add or GetVariable calls throw
            // NullReferenceException.
            _cache = null;
        }
    }
}
