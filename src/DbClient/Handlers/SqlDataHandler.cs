/*
 * Wraps one IDbConnection and at most one IDbTransaction. Callers use it to open and close the
 * connection, run a transaction, and execute commands built either from raw text and parameters or
 * from a procedure object whose class and properties carry SqlProcedureAttribute and
 * SqlParameterAttribute. Each command is created on the shared connection, given the current
 * Timeout, and enlisted in the active transaction if there is one. Results flow from a reader into
 * a DataTable and then a DataSet. ExecuteEntity turns that table into entities by reflecting over
 * SqlFieldAttribute and SqlEntityAttribute properties, recursing into nested entities. Two lock
 * objects guard the connection and transaction fields, and after Dispose the connection and
 * command methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using GALRIVAN.Data.SQL.DbClient.Attributes.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object;
using GALRIVAN.Data.SQL.DbClient.Entity;
using GALRIVAN.Data.SQL.DbClient.Handlers.Interfaces;

namespace GALRIVAN.Data.SQL.DbClient.Handlers
{
    public class SqlDataHandler : ISqlDataHandler, IDisposable
    {
        /// <summary>
        /// The default of 30 is copied into CommandTimeout when each command is created, so a
        /// change to Timeout affects only commands created afterwards.
        /// </summary>
        private int _timeout = 30;

        /// <summary>
        /// Guards _dbConnection. When both locks are needed, BeginTransaction takes
        /// _lockTransaction first and then this one; nested locking added elsewhere should keep
        /// that order so two threads cannot wait on each other.
        /// </summary>
        private readonly object _lockConnection = new object();

        private readonly object _lockTransaction = new object();

        private IDbConnection _dbConnection;

        /// <summary>
        /// Null while no transaction is active. BeginTransaction sets it, and a successful commit
        /// or rollback clears it.
        /// </summary>
        private IDbTransaction _dbTransaction;

        public IDbConnection DbConnection
        {
            get
            {
                lock (_lockConnection)
                {
                    return _dbConnection;
                }
            }
            private set
            {
                lock (_lockConnection)
                {
                    _dbConnection = value;
                }
            }
        }

        public IDbTransaction DbTransaction
        {
            get
            {
                lock (_lockTransaction)
                {
                    return _dbTransaction;
                }
            }
            private set
            {
                lock (_lockTransaction)
                {
                    _dbTransaction = value;
                }
            }
        }

        public bool IsTransactionActive
        {
            get
            {
                lock (_lockTransaction)
                {
                    // The DbTransaction getter locks _lockTransaction again. Monitor locks are
                    // re-entrant on the same thread, so this nesting does not block.
                    return DbTransaction != null;
                }
            }
        }

        public ConnectionState State
        {
            get
            {
                // The check runs before locking because Dispose sets the connection field to null,
                // and reading State through it would then fail with a less useful error.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("The connection has been disposed.");
                }

                lock (_lockConnection)
                {
                    return DbConnection.State;
                }
            }
        }

        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                // Zero is rejected as well as negative values, so every command receives a
                // positive timeout in seconds.
                if (value <= 0)
                {
                    throw new ArgumentException("The property value assigned is less than 0.");
                }

                _timeout = value;
            }
        }

        /// <summary>
        /// Set at the end of Dispose on both the explicit and the finalizer path.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Set at the start of Dispose and not cleared afterwards. RollbackTransaction reads it so
        /// it can return quietly when there is nothing to roll back.
        /// </summary>
        public bool IsDisposing { get; private set; }

        /// <summary>
        /// The connection is stored as given. It is neither opened nor checked for null here, so
        /// callers open it through OpenConnection.
        /// </summary>
        public SqlDataHandler(IDbConnection connection)
        {
            lock (_lockConnection)
            {
                DbConnection = connection;
            }
        }

        ~SqlDataHandler()
        {
            // Passing false means only the disposed flag is set, and the connection object is not
            // touched from the finalizer thread.
            Dispose(false);
        }

        #region Utilities

        /// <summary>
        /// Creates one new TEntity per row, in table order. Each is filled by MapEntityFromDataRow
        /// starting with an empty property-name path, so top-level column names carry no prefix.
        /// </summary>
        public static IList<TEntity> ConvertDataTableToEntity<TEntity>(DataTable dataTable) where TEntity : ISqlEntity, new()
        {
            IList<TEntity> entityList = new List<TEntity>();

            // Only attributes whose exact type is SqlFieldAttribute count, because the GetType
            // comparison excludes derived attribute types. The next scan does the same for
            // SqlEntityAttribute.
            PropertyInfo[] propertyList = typeof(TEntity).GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlFieldAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlFieldAttribute))).ToArray();

            PropertyInfo[] entityPropertyList = typeof(TEntity).GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlEntityAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlEntityAttribute))).ToArray();

            // With neither plain nor nested mapped properties, no row could set anything, so the
            // empty list returns without walking the rows.
            if (propertyList.Length == 0 && entityPropertyList.Length == 0)
            {
                return entityList;
            }

            foreach (DataRow dataRow in dataTable.Rows)
            {
                TEntity entity = new TEntity();

                MapEntityFromDataRow<TEntity>(entity, dataRow, new List<string>());

                entityList.Add(entity);
            }

            return entityList;
        }

        /// <summary>
        /// Builds one column per readable SqlFieldAttribute property, then adds one row per entity
        /// in list order, reading each property into its column.
        /// </summary>
        public static DataTable ConvertEntityToDataTable<TEntity>(IList<TEntity> entities) where TEntity : ISqlEntity, new()
        {
            DataTable result = new DataTable();

            PropertyInfo[] propertyList = typeof(TEntity).GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlFieldAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlFieldAttribute) && property.CanRead)).ToArray();

            // When no property qualifies, the table has no columns and the entities are ignored.
            if (propertyList.Length != 0)
            {
                foreach (PropertyInfo property in propertyList)
                {
                    SqlFieldAttribute attribute = (SqlFieldAttribute)property.GetCustomAttributes(typeof(SqlFieldAttribute), false).First();

                    // Two properties that resolve to the same column name make Columns.Add throw a
                    // DuplicateNameException.
                    string fieldName = string.IsNullOrWhiteSpace(attribute.FieldName) ? property.Name : attribute.FieldName;

                    // DataColumn does not accept Nullable<T> as its type, so an int? property
                    // becomes an int column and its nulls are stored as DBNull.
                    if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    {
                        result.Columns.Add(fieldName, Nullable.GetUnderlyingType(property.PropertyType));
                    }
                    else
                    {
                        result.Columns.Add(fieldName, property.PropertyType);
                    }
                }

                foreach (TEntity entity in entities)
                {
                    DataRow dataRow = result.NewRow();

                    foreach (PropertyInfo property in propertyList)
                    {
                        SqlFieldAttribute attribute = (SqlFieldAttribute)property.GetCustomAttributes(typeof(SqlFieldAttribute), false).First();

                        string fieldName = string.IsNullOrWhiteSpace(attribute.FieldName) ? property.Name : attribute.FieldName;

                        // Null property values are written as DBNull.Value, the DataRow marker for
                        // a missing value.
                        dataRow[fieldName] = property.GetValue(entity) ?? DBNull.Value;
                    }

                    result.Rows.Add(dataRow);
                }
            }

            return result;
        }

        #endregion Utilities

        #region Transaction Handling

        public void OpenConnection()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            lock (_lockConnection)
            {
                // Only a Closed connection is opened, so calling this on an already open
                // connection does nothing. Other states, such as Broken, are left as they are.
                if (DbConnection.State == ConnectionState.Closed)
                {
                    DbConnection.Open();
                }
            }
        }

        public void CloseConnection()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            lock (_lockConnection)
            {
                // Closes without checking the state, and does not clear DbTransaction, so any
                // transaction field set earlier is still set afterwards.
                DbConnection.Close();
            }
        }

        /// <summary>
        /// Only one transaction may exist at a time. The connection is not opened here, so
        /// OpenConnection normally comes first.
        /// </summary>
        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            // Holding _lockTransaction across both the null check and the assignment stops two
            // threads from each seeing null and starting two transactions.
            lock (_lockTransaction)
            {
                if (DbTransaction != null)
                {
                    throw new InvalidOperationException("There is another active transaction.");
                }

                lock (_lockConnection)
                {
                    DbTransaction = DbConnection.BeginTransaction(isolationLevel);
                }
            }
        }

        public void CommitTransaction()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            lock (_lockTransaction)
            {
                if (DbTransaction == null)
                {
                    throw new InvalidOperationException("There is no active transaction.");
                }

                // If Commit throws, the field is not cleared, so IsTransactionActive stays true
                // and RollbackTransaction can still be called.
                DbTransaction.Commit();
                DbTransaction.Dispose();
                // Clearing the field after a successful commit lets BeginTransaction start a new
                // transaction.
                DbTransaction = null;
            }
        }

        public void RollbackTransaction()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            lock (_lockTransaction)
            {
                if (DbTransaction == null)
                {
                    // During Dispose, having no transaction is the normal case, so the call
                    // returns instead of throwing.
                    if (IsDisposing)
                    {
                        return;
                    }

                    throw new InvalidOperationException("There is no active transaction.");
                }

                DbTransaction.Rollback();
                DbTransaction.Dispose();
                DbTransaction = null;
            }
        }

        #endregion Transaction Handling

        #region IDbCommand ISqlProcedure Execution Handling

        /// <summary>
        /// Explicit interface implementation, reached only through ISqlDataHandler; the Execute
        /// methods get to it by casting this.
        /// </summary>
        IDbCommand ISqlDataHandler.CreateCommand(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            IDbCommand command = null;

            lock (_lockConnection)
            {
                // Only creation holds the connection lock, and the command is configured outside
                // it.
                command = DbConnection.CreateCommand();
            }

            command.CommandType = commandType;
            command.CommandText = commandText;
            command.CommandTimeout = Timeout;

            lock (_lockTransaction)
            {
                // The command takes the transaction current at creation time. A command created
                // before BeginTransaction is not enlisted later.
                if (DbTransaction != null)
                {
                    command.Transaction = DbTransaction;
                }
            }

            // Parameters are added as given and in sequence order; a null sequence throws when
            // foreach enumerates it.
            foreach (IDataParameter parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }

            return command;
        }

        /// <summary>
        /// Builds a command from a procedure object. The class attribute supplies the command type
        /// and text, and each readable property with SqlParameterAttribute becomes one
        /// TDataParameterDriver parameter.
        /// </summary>
        IDbCommand ISqlDataHandler.CreateCommand<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("The connection has been disposed.");
            }

            IDbCommand command = null;

            // The lookup uses the object's runtime type and ignores inherited attributes, so the
            // attribute must sit on the concrete class itself.
            SqlProcedureAttribute attribute = (sqlProcedure.GetType().GetCustomAttributes(typeof(SqlProcedureAttribute), false) as SqlProcedureAttribute[]).FirstOrDefault();

            if (attribute == null)
            {
                throw new MissingMemberException("The SqlProcedure does not have a SqlProcedureAttibute decorating itself.");
            }

            lock (_lockConnection)
            {
                command = DbConnection.CreateCommand();
            }
            command.CommandType = attribute.CommandType;
            command.CommandText = attribute.CommandText;
            command.CommandTimeout = Timeout;

            lock (_lockTransaction)
            {
                if (DbTransaction != null)
                {
                    command.Transaction = DbTransaction;
                }
            }

            // All public properties are scanned. A property without SqlParameterAttribute yields
            // an empty array and adds nothing, and write-only properties are skipped by the
            // CanRead test.
            PropertyInfo[] propertyList = sqlProcedure.GetType().GetProperties();

            if (propertyList != null)
            {
                foreach (PropertyInfo property in propertyList)
                {
                    SqlParameterAttribute[] propertyAttributes = property.GetCustomAttributes(typeof(SqlParameterAttribute), false) as SqlParameterAttribute[];

                    if (propertyAttributes != null && property.CanRead)
                    {
                        foreach (SqlParameterAttribute propertyAttribute in propertyAttributes)
                        {
                            // A new driver is created per parameter and named and directed from
                            // the attribute. AllowMultiple is false, so each property yields at
                            // most one parameter. Parameters follow GetProperties order, which
                            // reflection does not promise to be declaration order.
                            TDataParameterDriver dataParameterDriver = new TDataParameterDriver()
                            {
                                ParameterName = propertyAttribute.ParameterName,
                                Direction = propertyAttribute.Direction
                            };

                            // The value is read now, so later changes to the property do not reach
                            // this command. A null value is replaced by DBNull.Value so the
                            // parameter carries a database null.
                            object value = property.GetValue(sqlProcedure);

                            if (value == null)
                            {
                                value = DBNull.Value;
                            }

                            dataParameterDriver.Value = value;

                            // The attribute's value is first tested as a DbType. A value not
                            // defined there but defined in SqlDbType is written by reflection to a
                            // property named SqlDbType on the driver. A value defined in neither
                            // leaves the driver's type as it was.
                            if (Enum.IsDefined(typeof(DbType), (int)propertyAttribute.DbType))
                            {
                                // Assigned after Value, so the attribute's type is the one left on
                                // the parameter.
                                dataParameterDriver.DbType = propertyAttribute.DbType;
                            }
                            else if (Enum.IsDefined(typeof(SqlDbType), (int)propertyAttribute.DbType))
                            {
                                dataParameterDriver.GetType().GetProperty("SqlDbType").SetValue(dataParameterDriver, propertyAttribute.DbType);
                            }

                            command.Parameters.Add(dataParameterDriver);
                        }
                    }
                }
            }

            return command;
        }

        #endregion IDbCommand ISqlProcedure Execution Handling

        #region Command Execution Handling

        public int ExecuteNonQuery(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            // Returns the provider's affected-row count; the command is disposed when the using
            // block ends.
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(commandType, commandText, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new()
        {
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(sqlProcedure))
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(commandType, commandText, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        public object ExecuteScalar<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new()
        {
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(sqlProcedure))
            {
                return command.ExecuteScalar();
            }
        }

        public IDataReader ExecuteReader(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(commandType, commandText, parameters))
            {
                // The caller owns the returned reader and must dispose it; only the command is
                // disposed here.
                return command.ExecuteReader();
            }
        }

        public IDataReader ExecuteReader<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new()
        {
            using (IDbCommand command = ((ISqlDataHandler)this).CreateCommand(sqlProcedure))
            {
                return command.ExecuteReader();
            }
        }

        public DataTable ExecuteTable(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            DataTable dataTable = null;

            using (IDataReader dataReader = ExecuteReader(commandType, commandText, parameters))
            {
                // The table is named after the class, and ExecuteEntity relies on that name to
                // find it again inside the DataSet.
                dataTable = new DataTable(nameof(SqlDataHandler));
                // Load reads from the reader before the using block disposes it.
                dataTable.Load(dataReader);
            }

            return dataTable;
        }

        public DataTable ExecuteTable<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new()
        {
            DataTable dataTable = null;

            using (IDataReader dataReader = ExecuteReader(sqlProcedure))
            {
                dataTable = new DataTable(nameof(SqlDataHandler));
                dataTable.Load(dataReader);
            }

            return dataTable;
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText, IEnumerable<IDataParameter> parameters)
        {
            DataSet dataSet = null;

            using (DataTable dataTable = ExecuteTable(commandType, commandText, parameters))
            {
                // The DataSet also takes the class name, giving ExecuteEntity a single table under
                // a known name.
                dataSet = new DataSet(nameof(SqlDataHandler));
                dataSet.Tables.Add(dataTable);
            }

            return dataSet;
        }

        public DataSet ExecuteDataSet<TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TDataParameterDriver : IDataParameter, new()
        {
            DataSet dataSet = null;

            using (DataTable dataTable = ExecuteTable(sqlProcedure))
            {
                dataSet = new DataSet(nameof(SqlDataHandler));
                dataSet.Tables.Add(dataTable);
            }

            return dataSet;
        }

        public IList<TEntity> ExecuteEntity<TEntity, TDataParameterDriver>(ISqlProcedure<TDataParameterDriver> sqlProcedure) where TEntity : ISqlEntity, new() where TDataParameterDriver : IDataParameter, new()
        {
            // Without SqlEntityAttribute on TEntity's class, this throws before any database call
            // is made.
            SqlEntityAttribute entityAttribute = (typeof(TEntity).GetCustomAttributes(typeof(SqlEntityAttribute), false) as SqlEntityAttribute[]).FirstOrDefault();

            if (entityAttribute == null)
            {
                throw new MissingMemberException("The SqlEntity does not have a SqlEntityAttibute decorating itself.");
            }

            PropertyInfo[] propertyList = typeof(TEntity).GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlFieldAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlFieldAttribute))).ToArray();

            // With no SqlFieldAttribute properties, the procedure is not executed and an empty
            // list returns. An entity mapped only through nested SqlEntityAttribute properties
            // therefore gets nothing here, unlike in ConvertDataTableToEntity.
            if (propertyList.Length == 0)
            {
                return new List<TEntity>();
            }

            // Looks the table up by the name that ExecuteTable gave it.
            DataTable dataTable = ExecuteDataSet(sqlProcedure).Tables[nameof(SqlDataHandler)];

            return ConvertDataTableToEntity<TEntity>(dataTable);
        }

        #endregion Command Execution Handling

        #region SqlData Mapping

        /// <summary>
        /// Fills the entity in two passes: first its SqlFieldAttribute properties from matching
        /// columns, then each SqlEntityAttribute property by creating a child and recursing.
        /// nestedEntities holds the property-name path above this entity.
        /// </summary>
        internal static void MapEntityFromDataRow<TEntity>(ISqlEntity entity, DataRow dataRow, List<string> nestedEntities) where TEntity : ISqlEntity, new()
        {
            // A path ["Order","Customer"] gives the prefix "Order.Customer.", and an empty path
            // gives "".
            string nestedEntitiesNames = nestedEntities.Count() > 0 ? $"{string.Join(".", nestedEntities.ToArray())}." : string.Empty;

            entity.GetType().GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlFieldAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlFieldAttribute) && property.CanWrite)).ToList().ForEach((PropertyInfo property) =>
                {
                    SqlFieldAttribute attribute = (SqlFieldAttribute)property.GetCustomAttributes(typeof(SqlFieldAttribute), false).First();

                    // With prefix "Order.", FieldName "Id" maps to column "Order.Id", and an empty
                    // FieldName on property "Total" maps to "Order.Total".
                    string fieldName = nestedEntitiesNames + (string.IsNullOrWhiteSpace(attribute.FieldName) ? property.Name : attribute.FieldName);

                    // A missing column is skipped and the property keeps its current value, so a
                    // row may fill only part of the entity.
                    if (!dataRow.Table.Columns.Contains(fieldName))
                    {
                        return;
                    }

                    Type propertyType = property.PropertyType;

                    // Nullable<T> is unwrapped so that the conversions below target T.
                    if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    {
                        propertyType = Nullable.GetUnderlyingType(propertyType);
                    }

                    // A DBNull cell is written as null before any type conversion is tried.
                    if (Convert.IsDBNull(dataRow[fieldName]))
                    {
                        property.SetValue(entity, null);
                    }
                    else if (propertyType.IsEnum)
                    {
                        // String cells are parsed by Enum.Parse and other values are converted by
                        // Enum.ToObject, so both a name such as "Active" and a numeric cell are
                        // accepted.
                        property.SetValue(entity, dataRow[fieldName] is string ? Enum.Parse(propertyType, (string)dataRow[fieldName]) : Enum.ToObject(propertyType, dataRow[fieldName]));
                    }
                    else if (propertyType == typeof(Guid) && dataRow[fieldName] is string)
                    {
                        // Covers GUIDs stored as text; a cell that already holds a Guid falls
                        // through to ChangeType.
                        property.SetValue(entity, Guid.Parse((string)dataRow[fieldName]));
                    }
                    else
                    {
                        // Covers the remaining types, for example a decimal cell into a double
                        // property; Convert.ChangeType throws when no conversion exists.
                        property.SetValue(entity, Convert.ChangeType(dataRow[fieldName], propertyType));
                    }
                });

            entity.GetType().GetProperties().Where(property =>
                property.GetCustomAttributes(typeof(SqlEntityAttribute), false).Any(attribute => attribute.GetType() == typeof(SqlEntityAttribute) && property.CanWrite)).ToList().ForEach((PropertyInfo property) =>
                {
                    SqlEntityAttribute attribute = (SqlEntityAttribute)property.GetCustomAttributes(typeof(SqlEntityAttribute), false).First();

                    // Uses the property name, not the attribute's Name. At the root, property
                    // "Customer" with PrimaryKey "Id" checks column "Customer.Id".
                    string fieldName = string.IsNullOrWhiteSpace(attribute.PrimaryKey) ? string.Empty : nestedEntitiesNames + property.Name + "." + attribute.PrimaryKey;

                    // The child is built when no key is configured, or when the key column exists
                    // and is non-null. Otherwise the property is left untouched, so a row with a
                    // null key leaves that nested entity unset.
                    if (string.IsNullOrWhiteSpace(fieldName) || (dataRow.Table.Columns.Contains(fieldName) && !Convert.IsDBNull(dataRow[fieldName])))
                    {
                        // Instantiates the declared property type, which must have a parameterless
                        // constructor and implement ISqlEntity.
                        ISqlEntity newEntity = (ISqlEntity)Activator.CreateInstance(property.PropertyType);
                        property.SetValue(entity, newEntity);

                        // Each child gets a fresh copy of the path, so sibling nested properties
                        // do not see each other's names in their prefixes.
                        MapEntityFromDataRow<TEntity>(newEntity, dataRow, new List<string>(nestedEntities) { property.Name });
                    }
                });
        }

        #endregion SqlData Mapping

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed == false)
            {
                // Set first so that the RollbackTransaction call below tolerates a missing
                // transaction instead of throwing.
                IsDisposing = true;

                if (disposing)
                {
                    try
                    {
                        // IsDisposed is still false at this point, so rollback and close pass
                        // their disposed checks. Rolling back before closing undoes any
                        // uncommitted transaction explicitly.
                        RollbackTransaction();
                        CloseConnection();
                    }
                    finally
                    {
                        // The finally block runs even if rollback or close throws, so the handler
                        // is still marked disposed and the connection released while the exception
                        // propagates.
                        IsDisposed = true;

                        lock (_lockConnection)
                        {
                            DbConnection.Dispose();

                            _dbConnection.Dispose();
                            DbConnection = null;

                            _dbConnection = null;
                        }
                    }
                }

                // Also marks the handler disposed on the finalizer path, where the block above is
                // skipped.
                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Cleanup has already run, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
