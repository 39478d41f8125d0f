/*
 * Provides a base for data-access classes that run commands over any IDbConnection, using one
 * connection string held in a static field shared by every instance. A subclass opens a connection
 * with OpenDBConnection, may start a transaction with BeginTransaction, and runs commands through
 * the Execute methods. It then commits or rolls back, and closes or disposes the connection. Every
 * failure goes to ExceptionHandler, which rethrows by default.
 */
using System;
using System.Data;
using System.Collections;
namespace DALDARA.EnergyUsageManager 

{
	public abstract class AbsConnection
	{
        public AbsConnection()
        {
            
  
        }

        /// <summary>
        /// Because the field is static, setting it changes the string used by every later
        /// OpenDBConnection call in the process, whichever subclass makes that call.
        /// </summary>
        public static string ConnString
        {
            get { return AbsConnection.strConnString; }
            set { AbsConnection.strConnString = value; }
        }
        protected static string strConnString = string.Empty;

        protected IDbTransaction TransactionObject
        {
            get { return objTran; }
        }

        #region "Methods for commiting And RollBack Transaction"

        /// <summary>
        /// Acts only while IsTransOn is true. The flag is cleared afterwards, so a second call, or
        /// a later RollbackTransaction, does nothing.
        /// </summary>
        protected virtual void CommitTransaction()
        {
            if (this.IsTransOn)
            {
                objTran.Commit();
                this.IsTransOn = false;
            }
        }
        
        protected virtual void RollbackTransaction()
        {
            if (this.IsTransOn)
            {
                objTran.Rollback();
                this.IsTransOn = false;
            }
        }
        #endregion
        #region "Methods for beginning Transaction, getting DbConnection, Opening, Closing and Disposing Connection"

        protected virtual void BeginTransaction(IDbConnection objConn)
        {
            // Stores the transaction in objTran, which TransactionObject exposes so subclasses can
            // attach it to their commands. IsTransOn is left unchanged.
            objTran = objConn.BeginTransaction();
        }

        protected virtual IDbConnection OpenDBConnection(IDbConnection objDBConn)
        {
            try
            {
                // The shared string is assigned before Open, so any string already on the passed
                // connection object is replaced.
                objDBConn.ConnectionString = strConnString;
                objDBConn.Open();
            }
            catch (Exception objExp)
            {
                this.ExceptionHandler(objExp);
            }
            return objDBConn;
        }
        
        protected virtual void CloseDBConnection(IDbConnection objDBConn)
        {
            try
            {
                objDBConn.Close();
            }
            catch (Exception objExp)
            {
                this.ExceptionHandler(objExp);
            }

        }

        protected virtual void DisposeDBConnection(IDbConnection objDBConn)
        {
            try
            {
                // Close runs before Dispose, and an exception from either goes to
                // ExceptionHandler.
                objDBConn.Close();
                objDBConn.Dispose();
            }
            catch (Exception objExp)
            {
                this.ExceptionHandler(objExp);
            }

        }
        #endregion
        #region "Method Handling Exception"

        /// <summary>
        /// By default this rethrows. An override that returns instead makes the Execute methods
        /// return whatever their result field held from an earlier call.
        /// </summary>
        protected virtual void ExceptionHandler(Exception objExp)
        {
            throw objExp;
        }
        #endregion
        #region "Procedures to execute query"

        protected virtual int ExecuteNonQuery(IDbCommand objCommand)
        {
            try
            {
                IntReturn = objCommand.ExecuteNonQuery();
            }
            catch (Exception objExp)
            {
                // This is the only Execute method that rolls back on failure, and it does so only
                // when IsTransOn is true, before the exception is passed on.
                this.RollbackTransaction();
                this.ExceptionHandler(objExp);
            }
            return IntReturn;
        }
        
        protected virtual IDataReader ExecuteDataReader(IDbCommand objCommand)
        {
            try
            {
                objDataReader = objCommand.ExecuteReader();
            }
            catch (Exception objExp)
            {
                this.ExceptionHandler(objExp);
            }
            return objDataReader;
        }

        protected virtual object ExecuteScalar(IDbCommand objCommand)
        {
            try
            {
                scalar = objCommand.ExecuteScalar();
            }
            catch (Exception objExp)
            {
                this.ExceptionHandler(objExp);
            }
            return scalar;
        }
        #endregion

		#region "DataMember decalaration"
		/// <summary>
		/// These fields hold the latest results of ExecuteNonQuery, ExecuteDataReader and
		/// ExecuteScalar, and they keep their values between calls on the same instance.
		/// </summary>
		protected int IntReturn = 0;
		protected IDataReader objDataReader;
		protected IDbTransaction objTran;
		protected object scalar;
        protected DataSet dsResult = null;
		protected System.Collections.ArrayList arrlstDataTables = new ArrayList();
	
        
		#endregion
        #region "Member fields to manage transaction"

        ///Flag to track whether the transaction is on or not
        private bool blnTransactionOn;
       

        /// <summary>
        /// CommitTransaction and RollbackTransaction clear this flag, and nothing shown here sets
        /// it to true.
        /// </summary>
        protected virtual bool IsTransOn
        {
            get { return blnTransactionOn; }
            set { blnTransactionOn = value; }
        }

        #endregion

	}
}
