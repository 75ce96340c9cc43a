/*
 * Reads and writes the speed-dial rows of the phones table with Npgsql commands. Each command runs
 * on a connection the caller passes in, and that connection must already be open. AddPhone and
 * EditPhone share SetPhoneParameters, so both write the same eight columns, and a contact with
 * null Users is stored as visible to userDbID alone. A row is listed for a user when its users
 * array holds that user's id and its pbxid matches the contact center. Each method runs one
 * statement and disposes its command and reader.
 */
using System;
using System.Collections.Generic;
using LaNet.Contact;
using Npgsql;

namespace Core
{
    /// <summary>
    /// The agents' own speed dial, kept as rows of the phones table (so reports show the names too).
    /// users holds the database ids of the users whose list shows the row.
    /// </summary>
    public static class PG_Phones
    {
        public static List<SpeedDialContact> GetLocalSpeedDial(string userDbID, string contactCenterID, NpgsqlConnection conn)
        {
            var result = new List<SpeedDialContact>();
            var pgsql = "SELECT id, phone, contact, pbxid, prefix, postfix, ismobile, ispublic, users FROM phones " +
                        "WHERE pbxid = @pbxid AND @user = ANY(users) ORDER BY id";
            using (var cmd = new NpgsqlCommand(pgsql, conn))
            {
                // A null contact center is sent as an empty string, as SetPhoneParameters stores
                // it, so rows saved without one are still found.
                cmd.Parameters.AddWithValue("pbxid", (object)contactCenterID ?? string.Empty);
                // userDbID must be numeric text; other text makes Convert.ToInt64 throw
                // FormatException, and null becomes 0.
                cmd.Parameters.AddWithValue("user", Convert.ToInt64(userDbID));
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Columns 0, 6 and 7 are read by position, so the SELECT list must keep
                        // its order. A NULL in ismobile or ispublic makes GetBoolean throw, and a
                        // NULL users cell gives null.
                        result.Add(new SpeedDialContact
                        {
                            id = dr.GetInt64(0),
                            ContactPhone = dr["phone"].ToString(),
                            ContactName = dr["contact"].ToString(),
                            ContactCenterID = dr["pbxid"].ToString(),
                            Prefix = dr["prefix"].ToString(),
                            Postfix = dr["postfix"].ToString(),
                            IsMobile = dr.GetBoolean(6),
                            IsPublic = dr.GetBoolean(7),
                            Users = dr["users"] as long[]
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a new row and gives the contact its id. Without users the row belongs to userDbID.
        /// </summary>
        public static void AddPhone(string userDbID, SpeedDialContact contact, NpgsqlConnection conn)
        {
            var pgsql = "INSERT INTO phones (phone, contact, pbxid, prefix, postfix, ismobile, ispublic, users) " +
                        "VALUES (@phone, @contact, @pbxid, @prefix, @postfix, @ismobile, @ispublic, @users) RETURNING id";
            using (var cmd = new NpgsqlCommand(pgsql, conn))
            {
                SetPhoneParameters(cmd, userDbID, contact);
                // With RETURNING id, ExecuteScalar gives the new row's id, and writing it back
                // lets the same object be edited or removed later.
                contact.id = Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        public static void EditPhone(string userDbID, SpeedDialContact contact, long recordID, NpgsqlConnection conn)
        {
            var pgsql = "UPDATE phones SET phone = @phone, contact = @contact, pbxid = @pbxid, prefix = @prefix, postfix = @postfix, " +
                        "ismobile = @ismobile, ispublic = @ispublic, users = @users WHERE id = @id";
            using (var cmd = new NpgsqlCommand(pgsql, conn))
            {
                SetPhoneParameters(cmd, userDbID, contact);
                // The row to update is chosen by recordID, not by contact.id.
                cmd.Parameters.AddWithValue("id", recordID);
                cmd.ExecuteNonQuery();
            }
        }

        public static void RemovePhone(SpeedDialContact contact, NpgsqlConnection conn)
        {
            using (var cmd = new NpgsqlCommand("DELETE FROM phones WHERE id = @id", conn))
            {
                cmd.Parameters.AddWithValue("id", contact.id);
                cmd.ExecuteNonQuery();
            }
        }

        private static void SetPhoneParameters(NpgsqlCommand cmd, string userDbID, SpeedDialContact contact)
        {
            cmd.Parameters.AddWithValue("phone", (object)contact.ContactPhone ?? DBNull.Value);
            cmd.Parameters.AddWithValue("contact", (object)contact.ContactName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("pbxid", (object)contact.ContactCenterID ?? string.Empty);
            cmd.Parameters.AddWithValue("prefix", (object)contact.Prefix ?? DBNull.Value);
            cmd.Parameters.AddWithValue("postfix", (object)contact.Postfix ?? DBNull.Value);
            cmd.Parameters.AddWithValue("ismobile", contact.IsMobile);
            cmd.Parameters.AddWithValue("ispublic", contact.IsPublic);
            // Users is stored as given, so an empty array keeps the row out of every user's list.
            cmd.Parameters.AddWithValue("users", contact.Users ?? new long[] { Convert.ToInt64(userDbID) });
        }
    }
}
