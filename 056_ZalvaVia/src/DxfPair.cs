/*
 * Holds group-code and value pairs from exchange files as strings, and looks them up by key alone
 * or by key and value together.
 */
using System;
using System.Collections.Generic;


namespace ZalvaVia
{
    public class DxfPair
    {
        public string key=string.Empty;
        public string val=string.Empty;

        public DxfPair(string k, string v)
        {
            key=k;
            val=v;
        }
    }

    public class DxfPairList : List<DxfPair>
    {
        public int FindKey(string ky)
        {
            for(int i=0;i<Count;i++)
            {
                // The comparison is case-sensitive with no trimming; the first match wins, and -1
                // is returned when there is none.
                if(string.Compare(this[i].key,ky)==0)
                {
                    return i;
                }
            }
            return -1;
        }

        public List<string> AsStringList()
        {
            List<string> st=new List<string>();
            foreach(DxfPair d in this)
            {
                // Keys and values alternate, so pair i ends up at positions 2i and 2i+1.
                st.Add(d.key);
                st.Add(d.val);
            }
            return st;
        }
        public bool Exist(string ky, string val)
        {
            foreach (DxfPair dp in this)
            {
                // Unlike FindKey, this check ignores surrounding spaces on both the key and the
                // value.
                if (dp.key.Trim() == ky.Trim() && dp.val.Trim()==val.Trim()) return true;
            }
            return false;
        }
    }
}
