/*
 * Wraps a generic enumerator of string-keyed JsonData pairs so it can be walked as a non-generic
 * dictionary enumerator, forwarding MoveNext and Reset and exposing each current pair as a
 * DictionaryEntry.
 */
namespace LitJson
{
	using System.Collections;
	using System.Collections.Generic;

	internal class OrderedDictionaryEnumerator : IEnumerator, IDictionaryEnumerator
    {
        IEnumerator<KeyValuePair<string, JsonData>> list_enumerator;

        public OrderedDictionaryEnumerator(IEnumerator<KeyValuePair<string, JsonData>> enumerator)
        {
            list_enumerator = enumerator;
        }

        public bool MoveNext()
        {
            return list_enumerator.MoveNext();
        }

        public void Reset()
        {
            list_enumerator.Reset();
        }

        /// <summary>
        /// Returns a DictionaryEntry rather than the KeyValuePair itself, so non-generic callers
        /// see the standard dictionary entry type.
        /// </summary>
        public object Current {
            get { return Entry; }
        }

        public DictionaryEntry Entry {
            get {
                var curr = list_enumerator.Current;
                return new DictionaryEntry(curr.Key, curr.Value);
            }
        }

        public object Key {
            get { return list_enumerator.Current.Key; }
        }

        public object Value {
            get { return list_enumerator.Current.Value; }
        }
	}
}
