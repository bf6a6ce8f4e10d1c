/*
 * Stores WorkflowCore workflow instances in a local SQLite file so that workflows survive a
 * restart. Every store call opens its own connection through TelemetryDb.Open and builds its
 * statement with TelemetryDb.Command, so no connection is kept between calls. EnsureStoreExists
 * must run before anything else, because it creates the Workflow and WorkflowError tables. The
 * WorkflowCore poller then calls GetRunnableInstances to find due ids, loads each one with
 * GetWorkflowInstance, and writes it back with PersistWorkflow. The event, subscription and
 * scheduled-command members all throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using NLog;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace miriRel
{
    /// <summary>
    /// The SQLite database on disk (TELEMETRY_DB) that keeps the workflows between runs.
    /// </summary>
    public static class TelemetryDb
    {
        /// <summary>
        /// The file path comes from TELEMETRY_DB on each call and defaults to telemetry.db,
        /// relative to the working directory. The caller owns the returned open connection and
        /// disposes of it with using.
        /// </summary>
        internal static SqliteConnection Open()
        {
            var conn = new SqliteConnection("Data Source=" + taldalixConfig.GetInstance().GetConfigString("TELEMETRY_DB", "telemetry.db"));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Values are bound as named parameters, such as ("$id", id), and are never spliced into
        /// the SQL text.
        /// </summary>
        internal static SqliteCommand Command(SqliteConnection conn, string sql, params (string, object)[] values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // A null value is bound as DBNull.Value, so it is stored as SQL NULL.
            foreach (var (name, value) in values)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        // Closes the pooled connections, which releases the database file.
        public static void Shutdown()
        {
            SqliteConnection.ClearAllPools();
        }
    }

    /// <summary>
    /// WorkflowCore persistence in TelemetryDb: each workflow instance is kept whole as JSON, with
    /// its status and next execution time beside it for the poller. The workflows here use no
    /// events, subscriptions or scheduled commands, so those are not stored.
    /// </summary>
    public class TelemetryDbPersistenceProvider : IPersistenceProvider
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// TypeNameHandling.All writes .NET type names into the JSON, so that members typed as
        /// object come back as their concrete types when the instance is read.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        /// <summary>
        /// Reports that ScheduleCommand and ProcessCommands are not available from this store.
        /// </summary>
        public bool SupportsScheduledCommands => false;

        public void EnsureStoreExists()
        {
            using var conn = TelemetryDb.Open();
            // IF NOT EXISTS makes this safe to run on every start, and existing rows are kept.
            // Both statements run in one command.
            TelemetryDb.Command(conn, "CREATE TABLE IF NOT EXISTS Workflow (Id TEXT PRIMARY KEY, Status INTEGER, NextExecution INTEGER, Instance TEXT);" +
                "CREATE TABLE IF NOT EXISTS WorkflowError (WorkflowId TEXT, ExecutionPointerId TEXT, ErrorTime TEXT, Message TEXT);").ExecuteNonQuery();
        }

        public Task<string> CreateNewWorkflow(WorkflowInstance workflow, CancellationToken cancellationToken = default)
        {
            // The Guid becomes the primary key. PersistWorkflow finishes its work before it
            // returns a completed task, so the row exists when the id is handed back.
            workflow.Id = Guid.NewGuid().ToString();
            PersistWorkflow(workflow, cancellationToken);
            return Task.FromResult(workflow.Id);
        }

        public Task PersistWorkflow(WorkflowInstance workflow, CancellationToken cancellationToken = default)
        {
            using var conn = TelemetryDb.Open();
            // INSERT OR REPLACE keys on Id and rewrites the whole row, so each persist replaces
            // the full JSON together with the Status and NextExecution columns. A null
            // NextExecution is stored as NULL.
            TelemetryDb.Command(conn, "INSERT OR REPLACE INTO Workflow (Id, Status, NextExecution, Instance) VALUES ($id, $status, $next, $instance)",
                ("$id", workflow.Id), ("$status", (int)workflow.Status), ("$next", workflow.NextExecution),
                ("$instance", JsonConvert.SerializeObject(workflow, settings))).ExecuteNonQuery();
            return Task.CompletedTask;
        }

        public async Task PersistWorkflow(WorkflowInstance workflow, List<EventSubscription> subscriptions, CancellationToken cancellationToken = default)
        {
            // The workflow row is written first. Any subscription in the list then reaches
            // CreateEventSubscription, which throws, so only a null or empty list lets the call
            // complete.
            await PersistWorkflow(workflow, cancellationToken);
            foreach (var subscription in subscriptions ?? new List<EventSubscription>())
                await CreateEventSubscription(subscription, cancellationToken);
        }

        public Task<IEnumerable<string>> GetRunnableInstances(DateTime asAt, CancellationToken cancellationToken = default)
        {
            var ids = new List<string>();
            using var conn = TelemetryDb.Open();
            // NextExecution is compared with asAt as UTC ticks, so stored values must be ticks for
            // the test to hold. A row whose NextExecution is NULL never matches, because NULL <= x
            // is not true in SQL.
            using var reader = TelemetryDb.Command(conn, "SELECT Id FROM Workflow WHERE Status = $status AND NextExecution <= $now",
                ("$status", (int)WorkflowStatus.Runnable), ("$now", asAt.ToUniversalTime().Ticks)).ExecuteReader();
            while (reader.Read())
                ids.Add(reader.GetString(0));
            return Task.FromResult<IEnumerable<string>>(ids);
        }

        public Task<WorkflowInstance> GetWorkflowInstance(string Id, CancellationToken cancellationToken = default)
        {
            using var conn = TelemetryDb.Open();
            // With no matching row, ExecuteScalar returns null and the method yields a null
            // instance instead of throwing.
            var json = TelemetryDb.Command(conn, "SELECT Instance FROM Workflow WHERE Id = $id", ("$id", Id)).ExecuteScalar() as string;
            return Task.FromResult(json == null ? null : JsonConvert.DeserializeObject<WorkflowInstance>(json, settings));
        }

        public Task PersistErrors(IEnumerable<ExecutionError> errors, CancellationToken cancellationToken = default)
        {
            using var conn = TelemetryDb.Open();
            foreach (var error in errors)
            {
                // Errors are logged and then appended. Nothing here reads WorkflowError back, and
                // the table is never cleared.
                log.Warn("Workflow {0} failed, tried again later: {1}", error.WorkflowId, error.Message);
                // ErrorTime is stored with the round-trip format "o", which keeps its time-zone
                // kind.
                TelemetryDb.Command(conn, "INSERT INTO WorkflowError (WorkflowId, ExecutionPointerId, ErrorTime, Message) VALUES ($wf, $ptr, $time, $msg)",
                    ("$wf", error.WorkflowId), ("$ptr", error.ExecutionPointerId), ("$time", error.ErrorTime.ToString("o")), ("$msg", error.Message)).ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }

        // The poller asks for due events; none is ever stored.
        public Task<IEnumerable<string>> GetRunnableEvents(DateTime asAt, CancellationToken cancellationToken = default)
        {
            // An empty list keeps the poller's event pass a no-op, unlike the throwing members
            // below.
            return Task.FromResult<IEnumerable<string>>(new List<string>());
        }

        // Queries of the workflow API, events, subscriptions and scheduled commands: not used here.
        public Task<IEnumerable<WorkflowInstance>> GetWorkflowInstances(IEnumerable<string> ids, CancellationToken cancellationToken = default) => throw Unused();
        /// <summary>
        /// Expression-bodied throws raise the exception at the call itself and do not return a
        /// faulted task.
        /// </summary>
        public Task<IEnumerable<WorkflowInstance>> GetWorkflowInstances(WorkflowStatus? status, string type, DateTime? createdFrom, DateTime? createdTo, int skip, int take) => throw Unused();
        public Task<string> CreateEventSubscription(EventSubscription subscription, CancellationToken cancellationToken = default) => throw Unused();
        public Task<IEnumerable<EventSubscription>> GetSubscriptions(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw Unused();
        public Task TerminateSubscription(string eventSubscriptionId, CancellationToken cancellationToken = default) => throw Unused();
        public Task<EventSubscription> GetSubscription(string eventSubscriptionId, CancellationToken cancellationToken = default) => throw Unused();
        public Task<EventSubscription> GetFirstOpenSubscription(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw Unused();
        public Task<bool> SetSubscriptionToken(string eventSubscriptionId, string token, string workerId, DateTime expiry, CancellationToken cancellationToken = default) => throw Unused();
        public Task ClearSubscriptionToken(string eventSubscriptionId, string token, CancellationToken cancellationToken = default) => throw Unused();
        public Task<string> CreateEvent(Event newEvent, CancellationToken cancellationToken = default) => throw Unused();
        public Task<Event> GetEvent(string id, CancellationToken cancellationToken = default) => throw Unused();
        public Task<IEnumerable<string>> GetEvents(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw Unused();
        public Task MarkEventProcessed(string id, CancellationToken cancellationToken = default) => throw Unused();
        public Task MarkEventUnprocessed(string id, CancellationToken cancellationToken = default) => throw Unused();
        public Task ScheduleCommand(ScheduledCommand command) => throw Unused();
        public Task ProcessCommands(DateTimeOffset asOf, Func<ScheduledCommand, Task> action, CancellationToken cancellationToken = default) => throw Unused();

        /// <summary>
        /// A new instance is created for each call, so every throw carries its own stack trace.
        /// </summary>
        private static NotSupportedException Unused()
        {
            return new NotSupportedException("The miriRel workflows use no workflow events, subscriptions or scheduled commands");
        }
    }
}
