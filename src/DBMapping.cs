/*
 * Caches object-mapping metadata read from the Sys_Object, Sys_Field and Sys_RelationObject tables
 * in three static case-insensitive hashtables keyed by object name. The first use of the class
 * loads every Sys_Object row. Field and relation tables are loaded lazily per object on first
 * request and kept until Refresh or RefreshBy replaces them. Every public method holds the lock on
 * the single instance, so loads and lookups from different threads run one at a time.
 */
using System.Collections;
using System.Collections.Specialized;
using Ufida.T.EAP.Data;

namespace Ufida.T.EAP.Dal
{
    public class DBMapping
    {
        /// <summary>
        /// Keys compare without regard to case, so "customer" and "Customer" share one entry, and
        /// this holds for all three tables.
        /// </summary>
        static Hashtable objectrelations = CollectionsUtil.CreateCaseInsensitiveHashtable();
        static Hashtable objectFields = CollectionsUtil.CreateCaseInsensitiveHashtable();
        static Hashtable objectTableName = CollectionsUtil.CreateCaseInsensitiveHashtable();
        /// <summary>
        /// Must stay after the three tables: static initializers run in text order, so the tables
        /// have to exist before this constructor fills objectTableName. Its query runs when the
        /// type is first touched, and a failure there surfaces as a TypeInitializationException.
        /// </summary>
        static DBMapping MAPPING = new DBMapping();

        DBMapping()
        {
            lookUpObjectToTableConfig();
        }


        /// <summary>
        /// Stores each Sys_Object row under its name value and overwrites any row with the same
        /// name. Names no longer in the table stay in place unless the caller cleared the table
        /// first, as Refresh does.
        /// </summary>
        void lookUpObjectToTableConfig()
        {
            DBSession session = DBSessionFactory.getDBSession();
            UFDataTable tab = session.search("select name, mainTable,type,imain,billItem from Sys_Object");
            UFDataRow[] rows = tab.getRowsArray();
            for (int i = 0; i < rows.Length; i++)
            {
                objectTableName[rows[i].GetValue("name")] = rows[i];
            }
        }

        public static void Refresh()
        {
            lock (MAPPING)
            {
                objectFields.Clear();
                objectrelations.Clear();
                objectTableName.Clear();
                MAPPING.lookUpObjectToTableConfig();
            }
        }

        public static void RefreshBy(string objectName)
        {
            lock (MAPPING)
            {
                DBSession session = DBSessionFactory.getDBSession();
                UFDataTable tabFields = session.search("select * from Sys_Field where object='" + SqlLiteral.Escape(objectName) + "'");
                if (objectFields.ContainsKey(objectName))
                    objectFields[objectName] = tabFields;
                else
                    objectFields.Add(objectName, tabFields);

                // search closes the session's connection, so the relations are read through a new one
                session = DBSessionFactory.getDBSession();
                UFDataTable tabRelations = session.search("select * from Sys_RelationObject where object='" + SqlLiteral.Escape(objectName) + "'");
                if (objectrelations.ContainsKey(objectName))
                    objectrelations[objectName] = tabRelations;
                else
                    objectrelations.Add(objectName, tabRelations);

            }
        }

        public static UFDataTable getFields(string objectName)
        {
            lock (MAPPING)
            {
                if (objectFields.ContainsKey(objectName))
                    return (UFDataTable)objectFields[objectName];
                DBSession session = DBSessionFactory.getDBSession();
                UFDataTable result = session.search("select * from Sys_Field where object='" + SqlLiteral.Escape(objectName) + "'");
                objectFields.Add(objectName, result);
                return result;
            }
        }

        public static UFDataTable getRelations(string objectName)
        {
            lock (MAPPING)
            {
                if (objectrelations.ContainsKey(objectName))
                    return (UFDataTable)objectrelations[objectName];
                DBSession session = DBSessionFactory.getDBSession();
                UFDataTable result = session.search("select * from Sys_RelationObject where object='" + SqlLiteral.Escape(objectName) + "'");
                objectrelations.Add(objectName, result);
                return result;
            }
        }


        public static UFDataRow getObjectToTableRow(string objectName)
        {
            lock (MAPPING)
            {
                if (objectTableName.ContainsKey(objectName))
                {
                    return (UFDataRow)objectTableName[objectName];
                }
                else
                {
                    // A miss reloads the whole Sys_Object table before trying again. If the name
                    // is still absent, the Hashtable indexer yields null.
                    MAPPING.lookUpObjectToTableConfig();
                    return (UFDataRow)objectTableName[objectName];
                }
            }
        }



    }
}
