/*
 * Runs a query over OleDb using the connection string in SysVariate and loads the rows into a
 * named table of the caller's DataSet.
 */
using System;
using System.Collections.Generic;
using Patrol.Model;
using System.Data.OleDb;
using System.Data;

namespace Patrol
{
    public class Data_Process 
    {
        public void DataFill(string SqlStr, string TableStr, DataSet DS)
        {
            using (OleDbConnection Conn = new OleDbConnection(SysVariate.ConnStr))
            {
                Conn.Open();
                // An existing table of that name is dropped first, so Fill builds a fresh table
                // rather than merging new rows into old ones.
                if (DS.Tables.Contains(TableStr))
                {
                    DS.Tables.Remove(TableStr);
                    OleDbDataAdapter Da = new OleDbDataAdapter(SqlStr, Conn);
                    Da.Fill(DS, TableStr);
                }
                else
                {
                    OleDbDataAdapter Da = new OleDbDataAdapter(SqlStr, Conn);
                    Da.Fill(DS, TableStr);
                }
                Conn.Close();
            }
        }
    }
}
