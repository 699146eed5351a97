/*
 * Keeps the cross-sections of one scan, reorders them in place by Station, and looks them up by
 * Name (exact match) or by FileName (ignoring case). Both lookups return the first match or null,
 * and Clone builds a new list from each section's own Clone.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace ValraVan
{
    /// <summary>
    /// Список сечений
    /// </summary>
    [Serializable]
    public class ClassSectionList:List<ClassSection>
    {
        /// <summary>
        /// Exchange sort: each slot i is compared with every later j and swapped when out of order,
        /// so slot i ends with the smallest (or largest, when down is true) remaining Station;
        /// equal stations are never swapped.
        /// </summary>
        public void SortByStation(bool down)//сортировка сечений по возрастанию или убыванию
        {
            for (int i = 0; i < Count - 1; i++)
                for (int j = i + 1; j < Count; j++)
                {
                    if(!down)
                    {
                        if (this[i].Station > this[j].Station)
                        {
                            ClassSection t = this[i];
                            this[i] = this[j];
                            this[j] = t;
                        }
                    }
                    else
                    {
                        if (this[i].Station < this[j].Station)
                        {
                            ClassSection t = this[i];
                            this[i] = this[j];
                            this[j] = t;
                        }
                    }
                }
        }
        /// <summary>
        /// Возвращает сечение по имени
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ClassSection GetByName(string name)
        {
            // Match is case-sensitive; a later section with a duplicate name is never returned.
            foreach(ClassSection s in this)
                if(name==s.Name)  return s;
            return null;
        }
        /// <summary>
        /// Возвращает сечение по имени файла
        /// </summary>
        /// <param name="fname"></param>
        /// <returns></returns>
        public ClassSection GetByFileName(string fname)
        {
            foreach (ClassSection s in this)
                if (string.Compare(fname,s.FileName,true)==0) return s;
            return null;
        }

        public ClassSectionList Clone()
        {
            ClassSectionList l=new ClassSectionList();
            // Order is kept, element for element.
            foreach (ClassSection s in this)l.Add(s.Clone());
            return l;
        }
    }
}
