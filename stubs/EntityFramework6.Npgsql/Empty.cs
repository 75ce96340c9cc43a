namespace Npgsql { }
