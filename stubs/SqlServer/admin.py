"""SQL Server stand-in: server-side work done for real (sessions, catalog views, backup/restore, DBCC,
ALTER DATABASE, logins and users)."""
import os
import re
import sqlite3

import functions
import tds
from tsql import SqlError, render, split_top, match_paren

CATALOG_TABLES = {
    'sys_databases': 'name, database_id, source_database_id, state, state_desc, user_access, user_access_desc, '
                     'compatibility_level, recovery_model_desc, is_read_only bit, create_date datetime',
    'sys_master_files': 'database_id, file_id, name, physical_name, type, type_desc, size, state, state_desc',
    'sys_database_files': 'file_id, name, physical_name, type, type_desc, size, state_desc',
    'sys_tables': 'name, object_id, schema_id, type, type_desc, create_date datetime',
    'sys_parameters': 'object_id, name, parameter_id, is_output bit, system_type_id, user_type_id, max_length, '
                      'precision, scale',
    'sys_server_principals': 'name, principal_id, type, type_desc, is_disabled bit, default_database_name',
    'sys_sql_logins': 'name, principal_id, type, type_desc, is_disabled bit, default_database_name, '
                      'default_language_name, is_policy_checked bit, is_expiration_checked bit',
    'sysusers': 'uid, name, islogin, issqluser',
    'sys_dm_io_virtual_file_stats': 'database_id, file_id, num_of_reads, num_of_writes, size_on_disk_bytes',
    'sysprocesses': 'spid, kpid, blocked, dbid, uid, cpu, physical_io, memusage, login_time datetime, '
                    'last_batch datetime, status, hostname, program_name, hostprocess, cmd, loginame, nt_username',
}


TYPE_IDS = {'int': 56, 'bigint': 127, 'smallint': 52, 'tinyint': 48, 'bit': 104, 'decimal': 106, 'numeric': 108,
            'money': 60, 'float': 62, 'real': 59, 'datetime': 61, 'smalldatetime': 58, 'date': 40, 'varchar': 167,
            'nvarchar': 231, 'char': 175, 'nchar': 239, 'text': 35, 'ntext': 99, 'varbinary': 165, 'binary': 173,
            'uniqueidentifier': 36, 'xml': 241}
TYPE_SIZES = {'int': 4, 'bigint': 8, 'smallint': 2, 'tinyint': 1, 'bit': 1, 'decimal': 17, 'numeric': 17,
              'money': 8, 'float': 8, 'datetime': 8, 'date': 3, 'uniqueidentifier': 16}


def object_id(name):
    return sum(ord(c) * 31 ** i for i, c in enumerate(name.lower())) % 2000000000 + 1000


def check_backup(path):
    with open(path, 'rb') as f:
        if f.read(16) != b'SQLite format 3\x00':
            raise SqlError(3241, "The media family on device '%s' is incorrectly formed. SQL Server cannot process "
                                 "this media family." % path)


class Admin:
    # ------------------------------------------------------------ catalog views

    def refresh_catalog(self, sql):
        """Fills the temp tables standing for the catalog views a statement reads (sys_tables__db: another db's)."""
        for name, table, db in set(re.findall(r'\b((sys_\w+?|sysprocesses|sysusers)(?:__(\w+))?)\b', sql)):
            cols = CATALOG_TABLES.get(table)
            if cols is None:
                continue
            self.conn.execute('DROP TABLE IF EXISTS temp."%s"' % name)
            self.conn.execute('CREATE TEMP TABLE "%s" (%s)' % (name, cols))
            self.schema = '"%s".' % db if db and db != self.db else ''
            fill = getattr(self, 'rows_' + table.replace('sys_', '', 1) if table.startswith('sys_') else
                           'rows_' + table)
            rows = fill()
            self.schema = ''
            if rows:
                self.conn.executemany('INSERT INTO temp."%s" VALUES (%s)' % (name, ','.join('?' * len(rows[0]))), rows)

    schema = ''

    def dbs(self):
        return sorted(self.server.catalog['databases'].items(), key=lambda kv: kv[1]['id'])

    def rows_databases(self):
        return [(n, d['id'], None, {'ONLINE': 0, 'EMERGENCY': 5, 'OFFLINE': 6}.get(d['state'], 0), d['state'],
                 {'MULTI_USER': 0, 'SINGLE_USER': 1, 'RESTRICTED_USER': 2}[d['user_access']], d['user_access'],
                 d['compat'], d['recovery'], d['read_only'], d['created']) for n, d in self.dbs()]

    def files(self, name):
        path = self.server.db_file(name)
        size = os.path.getsize(path) // 8192 if os.path.exists(path) else 0
        return [(1, name, path, 0, 'ROWS', size), (2, name + '_log', path + '-wal', 1, 'LOG', 0)]

    def rows_master_files(self):
        return [(d['id'], f[0], f[1], f[2], f[3], f[4], f[5], 0, d['state']) for n, d in self.dbs()
                for f in self.files(n)]

    def rows_database_files(self):
        db = self.schema.strip('".') or self.db
        return [f + (self.server.db(db)['state'],) for f in self.files(db)]

    def objects(self, types):
        rows = self.conn.execute("SELECT name, type FROM %ssqlite_master WHERE type IN ('table', 'view') "
                                 "AND name NOT LIKE '\\_\\_%%' ESCAPE '\\' AND name NOT LIKE 'sqlite%%'" % self.schema).fetchall()
        rows = [(n, 'U' if t == 'table' else 'V') for n, t in rows]
        rows += [(n, {'FN': 'FN'}.get(k, k)) for n, k in self.conn.execute('SELECT name, kind FROM %s__procs' % self.schema)
                 if k != 'V']
        names = {'U': 'USER_TABLE', 'V': 'VIEW', 'P': 'SQL_STORED_PROCEDURE', 'FN': 'SQL_SCALAR_FUNCTION'}
        now = functions.getdate()
        return [(n, object_id(n), 1, t, names[t], now) for n, t in rows if t in types]

    def rows_tables(self):
        return self.objects('U')

    def rows_parameters(self):
        from session import parse_routine
        out = []
        for name, body in self.conn.execute("SELECT name, body FROM __procs WHERE kind IN ('P', 'FN')"):
            for i, (p, _, output, typ) in enumerate(parse_routine(body)[0]):
                base = typ.split('(')[0]
                tid = TYPE_IDS.get(base, 231)
                args = [a for a in re.findall(r'\d+|max', typ)]
                length = -1 if args[:1] == ['max'] else int(args[0]) * (2 if base in ('nvarchar', 'nchar') else 1) \
                    if args and base in ('varchar', 'nvarchar', 'char', 'nchar', 'varbinary') else TYPE_SIZES.get(base, 8)
                prec, scale = (int(args[0]), int(args[1]) if len(args) > 1 else 0) if base in ('decimal', 'numeric') \
                    else (0, 0)
                out.append((object_id(name), '@' + p, i + 1, int(output), tid, tid, length, prec, scale))
        return out

    def rows_server_principals(self):
        return [(n, i + 1, l['type'], 'SQL_LOGIN' if l['type'] == 'S' else 'WINDOWS_LOGIN', l.get('disabled', 0),
                 l.get('default_db', 'master')) for i, (n, l) in enumerate(sorted(self.server.catalog['logins'].items()))]

    def rows_sql_logins(self):
        return [r + ('us_english', 0, 0) for r in self.rows_server_principals() if r[2] == 'S']

    def db_users(self):
        db = self.schema.strip('".') or self.db
        return sorted(self.server.db(db).get('users', {}).items())

    def rows_sysusers(self):
        return [(1, 'dbo', 1, 1), (2, 'guest', 0, 1)] + [(i + 5, n, 1, 1) for i, (n, u) in enumerate(self.db_users())]

    def rows_dm_io_virtual_file_stats(self):
        return [(r[0], r[1], 0, 0, r[6] * 8192) for r in self.rows_master_files()]

    def rows_sysprocesses(self):
        return [(s.spid, 0, 0, self.server.db(s.db)['id'] if s.db and self.server.db(s.db) else 0, 1, 0, 0, 0,
                 s.login_time, s.last_batch, s.status, s.host, s.app, '', s.command, s.user, '')
                for s in list(self.server.sessions.values())]

    # ------------------------------------------------------------ functions inside SQL

    def fn_sysvar(self, name):
        return {'spid': self.spid, 'version': 'Microsoft SQL Server 2019 (RTM) - 15.0.2000.5 (X64) (stand-in)',
                'servername': 'CALLERIA', 'trancount': self.trancount if self.txn else 0,
                'error': 0, 'fetch_status': -1, 'language': 'us_english', 'servicename': 'MSSQLSERVER',
                'max_connections': 32767}.get(name)

    trancount = 0

    def fn_db_name(self, dbid=None):
        if dbid is None:
            return self.db
        return next((n for n, d in self.dbs() if d['id'] == int(dbid)), None)

    def fn_db_id(self, name=None):
        d = self.server.db(name or self.db)
        return d['id'] if d else None

    def fn_object_id(self, name, kind=None):
        name = name.replace('[', '').replace(']', '').split('.')[-1]
        if name.startswith('#'):
            name = 'temp_' + name.lstrip('#')
            found = self.conn.execute("SELECT 1 FROM temp.sqlite_master WHERE name = ? COLLATE NOCASE", (name,))
        else:
            found = self.conn.execute("SELECT 1 FROM sqlite_master WHERE name = ? COLLATE NOCASE UNION ALL "
                                      "SELECT 1 FROM __procs WHERE name = ?", (name, name.lower()))
        return object_id(name) if found.fetchone() else None

    def fn_type_name(self, tid):
        return next((n for n, i in TYPE_IDS.items() if i == tid), None)

    def fn_odbcprec(self, tid, length, prec):
        return prec if tid in (106, 108) else length if length and length > 0 else TYPE_SIZES.get(self.fn_type_name(tid))

    def fn_odbcscale(self, tid, scale):
        return scale if tid in (106, 108) else None

    def fn_serverproperty(self, prop):
        return {'productversion': '15.0.2000.5', 'productlevel': 'RTM', 'edition': 'Express Edition (64-bit)',
                'engineedition': 4, 'machinename': 'CALLERIA', 'servername': 'CALLERIA', 'instancename': None,
                'collation': 'SQL_Latin1_General_CP1_CI_AS', 'isclustered': 0, 'isintegratedsecurityonly': 0,
                'processid': os.getpid()}.get(str(prop).lower())

    def fn_databasepropertyex(self, name, prop):
        d = self.server.db(name)
        if d is None:
            return None
        return {'useraccess': d['user_access'], 'status': d['state'], 'recovery': d['recovery'],
                'updateability': 'READ_ONLY' if d['read_only'] else 'READ_WRITE',
                'collation': 'SQL_Latin1_General_CP1_CI_AS', 'version': 904}.get(str(prop).lower())

    # ------------------------------------------------------------ system procedures

    def sp_who2(self, args, out):
        cols = ['SPID', 'Status', 'Login', 'HostName', 'BlkBy', 'DBName', 'Command', 'CPUTime', 'DiskIO',
                'LastBatch', 'ProgramName', 'SPID', 'REQUESTID']
        rows = []
        for s in sorted(list(self.server.sessions.values()), key=lambda s: s.spid):
            if args and args[0] is not None and str(args[0]).isdigit() and int(args[0]) != s.spid:
                continue
            rows.append(('%-5d' % s.spid, 'RUNNABLE' if s is self else s.status, s.user, s.host, '  .',
                         s.db, 'SELECT INTO' if s is self else s.command, 0, 0, s.last_batch[5:19].replace('-', '/'),
                         s.app, '%-5d' % s.spid, 0))
        self.result(out, cols, rows)

    def sp_addrolemember(self, args, out):
        role, member = args[0], args[1]
        users = self.server.db(self.db).setdefault('users', {})
        users.setdefault(member.lower(), {'login': member, 'roles': []})['roles'].append(role)
        self.server.save()

    def sp_droprolemember(self, args, out):
        pass

    def sp_resetstatus(self, args, out):
        pass

    sp_delete_database_backuphistory = sp_resetstatus   # no backup history is kept

    def sp_reset_connection(self, args, out):
        self.reset()

    # ------------------------------------------------------------ statements

    def do_kill(self, s, scope, out):
        spid = int(s[1].text)
        target = self.server.sessions.get(spid)
        if target is None:
            raise SqlError(6106, 'Process ID %d is not an active process ID.' % spid)
        if target is self:
            raise SqlError(6104, 'Cannot use KILL to kill your own process.')
        target.kill()
        out.done(None, 0)

    def kill(self):
        self.server.sessions.pop(self.spid, None)
        if self.sock is not None:
            try:
                import socket
                self.sock.shutdown(socket.SHUT_RDWR)
            except OSError:
                pass

    def admin_create(self, s, scope, out):
        kind = s[1].up
        if kind == 'DATABASE' and any(t.up == 'ATTACH' for t in s):
            self.attach_database(s[2].name().strip().lower(), s)
            self.server.generation += 1
        elif kind == 'DATABASE':
            self.server.create_database(s[2].name()) if not (self.loading and self.server.db(s[2].name())) else None
            self.server.generation += 1
            self.reopen()
        elif kind == 'LOGIN':
            name = s[2].name()
            if name in self.server.catalog['logins'] and not self.loading:
                raise SqlError(15025, "The server principal '%s' already exists." % name)
            self.server.catalog['logins'][name] = {'type': 'U' if any(t.up == 'WINDOWS' for t in s) else 'S'}
            self.login_options(name, s)
        elif kind == 'USER':
            name = s[2].name()
            login = next((s[i + 1].name() for i, t in enumerate(s) if t.up == 'LOGIN' and i + 1 < len(s)), name)
            self.server.db(self.db).setdefault('users', {})[name.lower()] = {'login': login, 'roles': []}
            self.server.save()
        elif kind in ('ROLE', 'SCHEMA', 'TYPE', 'SYNONYM', 'STATISTICS'):
            pass
        else:
            raise SqlError(102, "Incorrect syntax near '%s'." % s[1].text)
        out.done(None, 0)

    def login_options(self, name, s):
        """CREATE/ALTER LOGIN: PASSWORD=, DEFAULT_DATABASE=, ENABLE/DISABLE (kept in catalog.json)."""
        login = self.server.catalog['logins'].get(name)
        if login is None:
            raise SqlError(15151, "Cannot alter the login '%s', because it does not exist or you do not have "
                                  "permission." % name)
        for i, t in enumerate(s):
            if t.up == 'PASSWORD' and s[i + 1].text == '=':
                login['password'] = s[i + 2].text.lstrip('Nn')[1:-1].replace("''", "'")
            elif t.up == 'DEFAULT_DATABASE':
                login['default_db'] = s[i + 2].name().lower()
            elif t.up in ('DISABLE', 'ENABLE') and i == 3:
                login['disabled'] = int(t.up == 'DISABLE')
        self.server.save()

    def do_drop_principal(self, kind, name):
        if kind == 'LOGIN':
            if self.server.catalog['logins'].pop(name, None) is None:
                raise SqlError(15151, "Cannot drop the login '%s', because it does not exist or you do not have "
                                      "permission." % name)
        else:
            if self.server.db(self.db).get('users', {}).pop(name.lower(), None) is None:
                raise SqlError(15151, "Cannot drop the user '%s', because it does not exist or you do not have "
                                      "permission." % name)
        self.server.save()

    def check_login(self, password):
        login = self.server.catalog['logins'].get(self.user)
        if login is not None and (login.get('disabled') or login.get('password') not in (None, password)):
            raise SqlError(18456, "Login failed for user '%s'." % self.user, 14)

    def sp_detach_db(self, args, out):
        name = str(args[0]).strip().lower()
        if self.server.db(name) is None:
            raise SqlError(15010, "The database '%s' does not exist." % name)
        if any(x.db == name for x in self.server.sessions.values()):
            raise SqlError(3703, "Cannot detach the database '%s' because it is currently in use." % name)
        del self.server.catalog['databases'][name]
        self.server.save()
        self.server.generation += 1

    def attach_database(self, name, s):
        """CREATE DATABASE x ON (FILENAME = '...') FOR ATTACH: the file is a database file this server wrote."""
        k = next(i for i, t in enumerate(s) if t.up == 'FILENAME')
        path = s[k + 2].text.lstrip('Nn')[1:-1].replace("''", "'").replace('\\', os.sep)
        if not os.path.exists(path):
            raise SqlError(5120, 'Unable to open the physical file "%s". Operating system error 2.' % path)
        check_backup(path)
        target = self.server.db_file(name)
        if os.path.abspath(path) != os.path.abspath(target):
            src, dst = sqlite3.connect(path), sqlite3.connect(target)
            src.backup(dst)
            dst.close()
            src.close()
        self.server.create_database(name)

    def drop_database(self, name):
        name = name.lower()
        if self.server.db(name) is None:
            raise SqlError(3701, "Cannot drop the database '%s', because it does not exist." % name)
        for sess in list(self.server.sessions.values()):
            if sess.db == name:
                raise SqlError(3702, "Cannot drop database \"%s\" because it is currently in use." % name)
        del self.server.catalog['databases'][name]
        self.server.save()
        self.server.generation += 1
        for suffix in ('', '-wal', '-shm'):
            if os.path.exists(self.server.db_file(name) + suffix):
                os.remove(self.server.db_file(name) + suffix)

    def alter_database(self, s, out):
        name = s[2].name().strip().lower()
        d = self.server.db(name)
        if d is None:
            raise SqlError(5011, "User does not have permission to alter database '%s', the database does not exist, "
                                 "or the database is not in a state that allows access checks." % name, 14)
        k = next(i for i, t in enumerate(s) if t.up in ('SET', 'MODIFY', 'COLLATE'))
        if s[k].up != 'SET':
            return out.done(None, 0)
        opt = s[k + 1].up
        if opt in ('SINGLE_USER', 'MULTI_USER', 'RESTRICTED_USER'):
            if opt == 'SINGLE_USER':
                others = [x for x in self.server.sessions.values() if x.db == name and x is not self]
                if others and not any(t.up in ('ROLLBACK', 'NO_WAIT') for t in s[k:]):
                    raise SqlError(5061, "ALTER DATABASE failed because a lock could not be placed on database "
                                         "'%s'. Try again later." % name)
                for x in others:
                    x.kill()
            d['user_access'] = opt
        elif opt in ('ONLINE', 'OFFLINE', 'EMERGENCY'):
            d['state'] = opt
        elif opt in ('READ_ONLY', 'READ_WRITE'):
            d['read_only'] = int(opt == 'READ_ONLY')
        elif opt == 'COMPATIBILITY_LEVEL':
            d['compat'] = int(s[k + 3].text)
        elif opt == 'RECOVERY':
            d['recovery'] = s[k + 2].up
        self.server.save()
        out.done(None, 0)

    def disk(self, s):
        k = next((i for i, t in enumerate(s) if t.up == 'DISK'), None)
        if k is None:
            raise SqlError(3201, 'Cannot open backup device. Only DISK = \'...\' is supported.')
        t = s[k + 2]
        if t.kind != 'str':
            return None
        path = t.text.lstrip('Nn')[1:-1].replace("''", "'")
        return path.replace('\\', os.sep) if os.sep != '\\' else path

    def disk_path(self, s, scope):
        k = next((i for i, t in enumerate(s) if t.up == 'DISK'), None)
        if k is not None and s[k + 2].kind == 'var':
            path = str(self.scalar([s[k + 2]], scope))
            return path.replace('\\', os.sep) if os.sep != '\\' else path
        path = self.disk(s)
        if path is None:
            raise SqlError(3201, 'Cannot open backup device. Only DISK = \'...\' is supported.')
        return path

    def do_backup(self, s, scope, out):
        if s[1].up == 'LOG':
            return out.done(None, 0)
        name = (self.scalar([s[2]], scope) if s[2].kind == 'var' else s[2].name()).strip().lower()
        if self.server.db(name) is None:
            raise SqlError(911, "Database '%s' does not exist." % name)
        path = self.disk_path(s, scope)
        if os.path.dirname(path) and not os.path.isdir(os.path.dirname(path)):
            raise SqlError(3201, 'Cannot open backup device \'%s\'. Operating system error 3(The system cannot find '
                                 'the path specified.).' % path, 16)
        if os.path.exists(path):
            os.remove(path)
        src = sqlite3.connect(self.server.db_file(name))
        dst = sqlite3.connect(path)
        src.backup(dst)
        dst.execute('PRAGMA journal_mode=DELETE')
        dst.close()
        src.close()
        pages = os.path.getsize(path) // 8192
        out.add(tds.message(4035, 'Processed %d pages for database \'%s\', file \'%s\' on file 1.' % (pages, name, name),
                            0, info=True, server='CALLERIA'))
        out.add(tds.message(3014, 'BACKUP DATABASE successfully processed %d pages.' % pages, 0, info=True,
                            server='CALLERIA'))
        out.done(None, 0)

    def do_restore(self, s, scope, out):
        if s[1].up in ('FILELISTONLY', 'HEADERONLY', 'VERIFYONLY'):
            path = self.disk_path(s, scope)
            if not os.path.exists(path):
                raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 2." % path)
            check_backup(path)
            if s[1].up == 'FILELISTONLY':
                name = os.path.splitext(os.path.basename(path))[0]
                self.result(out, ['LogicalName', 'PhysicalName', 'Type', 'FileId'],
                            [(name, path, 'D', 1), (name + '_log', path + '-wal', 'L', 2)])
            elif s[1].up == 'HEADERONLY':
                self.result(out, ['BackupName', 'DatabaseName', 'BackupType', 'Position'], [(None, None, 1, 1)])
            else:
                out.add(tds.message(3262, 'The backup set on file 1 is valid.', 0, info=True, server='CALLERIA'))
                out.done(None, 0)
            return
        name = (self.scalar([s[2]], scope) if s[2].kind == 'var' else s[2].name()).strip().lower()
        path = self.disk_path(s, scope)
        if not os.path.exists(path):
            raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 2(The system cannot find "
                                 "the file specified.)." % path)
        check_backup(path)
        if self.server.db(name) is None:
            self.server.create_database(name)
            self.server.generation += 1
        others = [x for x in self.server.sessions.values() if x.db == name and x is not self]
        if others or self.db == name:
            raise SqlError(3101, 'Exclusive access could not be obtained because the database is in use.')
        src = sqlite3.connect(path)
        dst = sqlite3.connect(self.server.db_file(name), timeout=30)
        src.backup(dst)
        dst.close()
        src.close()
        d = self.server.db(name)
        d['state'] = 'ONLINE'
        self.server.save()
        out.add(tds.message(3014, 'RESTORE DATABASE successfully processed.', 0, info=True, server='CALLERIA'))
        out.done(None, 0)

    def do_dbcc(self, s, scope, out):
        what = s[1].up
        if what not in ('CHECKDB', 'CHECKTABLE'):
            return out.done(None, 0)
        args = split_top(s[3:match_paren(s, 2)]) if len(s) > 2 and s[2].text == '(' else []
        target = render(args[0]).strip("'").replace('[', '').replace(']', '') if args else self.db
        parts = target.split('.')
        name = parts[0].lower() if what == 'CHECKDB' else (parts[0].lower() if len(parts) == 3 else self.db)
        table = parts[-1] if what == 'CHECKTABLE' else None
        d = self.server.db(name)
        if d is None:
            raise SqlError(2520, "Could not find database '%s'." % name)
        cols = ['Error', 'Level', 'State', 'MessageText', 'RepairLevel', 'Status', 'DbId', 'DbFragId', 'ObjectId',
                'IndexId', 'PartitionId', 'AllocUnitId', 'RidDbId', 'RidPruId', 'File', 'Page', 'Slot', 'RefDbId',
                'RefPruId', 'RefFile', 'RefPage', 'RefSlot', 'Allocation']
        rows, errors = [], 0

        def row(err, level, text, oid=0, repair=None):
            rows.append((err, level, 1, text, repair, 0, d['id'], 1, oid, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1))
        conn = sqlite3.connect(self.server.db_file(name))
        try:   # SQLite's integrity check, table by table: 8990 rows name the damaged tables
            tables = [table] if table else [r[0] for r in conn.execute(
                "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_%' "
                "ESCAPE '\\'")]
            for t in tables:
                problems = [r[0] for r in conn.execute('PRAGMA integrity_check("%s")' % t)]
                if problems != ['ok']:
                    errors += len(problems)
                    for p in problems:
                        row(8939, 16, p, object_id(t), 'repair_allow_data_loss')
                    row(8990, 10, "CHECKDB found 0 allocation errors and %d consistency errors in table '%s' (object ID "
                        "%d)." % (len(problems), t, object_id(t)), object_id(t), 'repair_allow_data_loss')
                else:
                    n = conn.execute('SELECT count(*) FROM "%s"' % t).fetchone()[0]
                    row(2593, 10, 'There are %d rows in 1 pages for object "%s".' % (n, t), object_id(t))
        except sqlite3.DatabaseError as e:
            errors += 1
            row(8921, 16, 'Check terminated. A failure was detected while collecting facts: %s' % e)
        finally:
            conn.close()
        row(8989, 10, 'CHECKDB found 0 allocation errors and %d consistency errors in database \'%s\'.' % (errors, name))
        if any(t.up == 'TABLERESULTS' for t in s):
            self.result(out, cols, rows)
        else:
            for r in rows:
                out.add(tds.message(r[0], r[3], 0, info=True, server='CALLERIA'))
            out.done(None, 0)
