/*
 * Defines a disposable database handler contract built around one IDbConnection and an optional
 * IDbTransaction, with members to open and close the connection and to manage the transaction.
 * Commands can be built and run from a raw command type, text and parameter list, or from an
 * ISqlProcedure tied to a concrete parameter type. Results come back as a scalar, a reader, a
 * DataTable, a DataSet or a list of entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Entity;

namespace GALRIVAN.Data.SQL.DbClient.Handlers.Interfaces
{
	public interface ISqlDataHandler : IDisposable
	{
		#region Properties
		IDbConnection DbConnection { get; }
		IDbTransaction DbTransaction { get; }
		bool IsTransactionActive { get; }
		ConnectionState State { get; }
		int Timeout { get; set; }
		bool IsDisposed { get; }
		#endregion

		#region Methods
		void OpenConnection();
		void CloseConnection();

		void BeginTransaction(IsolationLevel isolationLevel);
		void CommitTransaction();
		void RollbackTransaction();

		IDbCommand CreateCommand(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);
		/// <summary>
		/// The new() constraint lets an implementation construct parameters of the driver type
		/// itself.
		/// </summary>
		IDbCommand CreateCommand<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new();

		int ExecuteNonQuery(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);
		int ExecuteNonQuery<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new();

		object ExecuteScalar(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);
		object ExecuteScalar<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new();

		IDataReader ExecuteReader(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);
		IDataReader ExecuteReader<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new();

		DataTable ExecuteTable(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);
		DataTable ExecuteTable<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new();

		/// <summary>
		/// Unlike the other execute methods, the DataSet variant has no ISqlProcedure overload.
		/// </summary>
		DataSet ExecuteDataSet(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters);

		/// <summary>
		/// The new() constraint on TEntity lets an implementation create entity instances without
		/// arguments.
		/// </summary>
		IList<TEntity> ExecuteEntity<TEntity, TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) 
			where TEntity : ISqlEntity, new() 
			where TDataParameterDriver : IDataParameter, new();
		#endregion
	}
}
