/*
 * Opens and hands out SQLite connections, and sets up the table classes. Start scans this assembly
 * for non-abstract types whose direct base type is ITable, records each one and calls its public
 * static Init. GetConnection resolves a connection by database name through GetOrUpdate, with
 * CreateConnection as the factory. The debug OnReset event calls the static Drop of every recorded
 * type.
 */
using ExEvent;
using SQL;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DBManager : CrossSceneSingleton<DBManager> {

    Dictionary<string, SQLiteConnection> connections = new Dictionary<string, SQLiteConnection>();
    List<Type> types = new List<Type>();

    protected void Start () {
        // Only direct subclasses of ITable match, because the test compares BaseType and does not
        // walk up the hierarchy.
        var tableTypes = System.Reflection.Assembly.GetAssembly(GetType()).GetTypes().Where(t => t.BaseType == typeof(ITable));
        foreach (var type in tableTypes) {
            if (type.IsAbstract) continue;
            types.Add(type);
            type.GetMethod("Init", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Invoke(null, null);
        }
	}

    public SQLiteConnection GetConnection(string DatabaseName = "default") {
        return connections.GetOrUpdate(DatabaseName, () => CreateConnection(DatabaseName));
    }

    public SQLiteConnection CreateConnection(string DatabaseName) {
        // The file is named after the database, so "default" becomes default.s3db under
        // Application.persistentDataPath.
        string connectionString = Application.persistentDataPath + "/" + DatabaseName + ".s3db";
        var conn = new SQLiteConnection(connectionString, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
        return conn;
    }

    [ExEventHandler(typeof(DebugEvents.OnReset))]
    void OnReset(BaseEvent e) {
		foreach (var type in types) {
            type.GetMethod("Drop", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Invoke(null, null);
        }
    }
}
