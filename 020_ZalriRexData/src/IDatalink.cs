using System;
using System.Collections;
using System.Data;


namespace ZalriRex.Data
{
    /// <summary>  
    /// This interface must be implemented by all datalink clients.  No set order for how to use the 
    /// building methods and insert methods have been enforced.  The Last Build method called will
    /// be used to generate a query. The execute method is for queries that may contain alters, or drops.
    /// The update and insert methods build, and then execute the results of the build methods.
    /// These methods may be used if more manual control over the query commands are needed.
    /// For instance, executing string query builders will not check syntax of the query, making a more
    /// flexible interface.  However, the versions of the insert and update methods have been created to 
    /// help prevent string sql injection for commonly used objects of datetime, strings, and integers.  
    /// These objects are checked for the appropriate characters which might open the database to a SQL 
    /// injection attack.  
    /// </summary>
    public interface IDatalink
    {
        #region Properties

        /// <summary>
        /// These properties allow the connection strings for built datalinks to be set externally.
        /// For instance, a custom configuration file can be read and parsed for the connection strings 
        /// that would be required for various properties in the application.
        /// </summary>
        string ConnectionProperties { get; set; }
        bool DebugActive { get; set; }

        /// <summary>
        /// LastException returns the last exception that was generated.  
        /// This value needs to be tracked for troubleshooting.
        /// </summary>
        Exception LastException { get; }
        #endregion

        #region Query Builders
        /// <summary>
        /// Query Build methods require at least one array to parametize the query with data prior to
        /// executing.
        /// </summary>
        string BuildInsertQuery(ArrayList fields, ArrayList values, string tabelname);
        /// <summary>
        /// This overload takes no criteria, so nothing the caller supplies limits which rows the
        /// built statement targets.
        /// </summary>
        string BuildUpdateQuery(ArrayList fields, ArrayList values, string tabelname);
        /// <summary>
        /// Criteria is raw query text rather than an entry in the values list, so it does not get
        /// the value checks the summary describes.
        /// </summary>
        string BuildUpdateQuery(ArrayList fields, ArrayList values, string tabelname, string Criteria);
        #endregion

        #region Insert and update methods
        /// <summary>
        /// Overloaded methods for updating elements in backend database.  The versions with three parameters 
        /// are the most secure in preventing string injection.
        /// </summary>
        int Insert(string query);
        /// <summary>
        /// The fields and values lists are read as a pair, so each value should sit at the same
        /// position as the field it fills.
        /// </summary>
        int Insert(ArrayList fields, ArrayList values, string tabelname);
        /// <summary>
        /// Unlike Insert, the int returned here is the new identity value of the inserted row, not
        /// a count.
        /// </summary>
        int InsertReturnIdentity(ArrayList fields, ArrayList values, string tabelname);
        int Update(string query);
        int Update(ArrayList fields, ArrayList values, string tabelname);
        int Update(ArrayList fields, ArrayList values, string tabelname, string Criteria);
        /// <summary>
        /// The condition is passed as one field and value pair, so its value travels like the other
        /// values instead of as raw criteria text.
        /// </summary>
        int Update(ArrayList fields, ArrayList values, string tabelname, string criteriaField, Object criteriaValue);
        #endregion

        #region Select/Update Querying
        /// <summary>
        /// Select query is for specific queries submitted by the developer.
        /// 
        /// Execute query is for non-standard database queries.
        /// </summary>
        IDataReader Select(string query);
        /// <summary>
        /// Intended for statements such as alters or drops, which the insert and update builders do
        /// not produce.
        /// </summary>
        int Execute(string query);
        #endregion

        #region Transacted Queries
        /// <summary>
        /// These methods allow multiple queries to be parameterized prior to a commit.
        /// </summary>
        void BeginTransaction();
        /// <summary>
        /// The returned bool, along with LastException, is how a caller learns whether the commit
        /// succeeded.
        /// </summary>
        bool CommitTransaction();
        void RollbackTransaction();
        #endregion
    }
}
