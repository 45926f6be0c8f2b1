#!/usr/bin/env bash
# Lays out a try of the ServicePack program (README, ServicePack): an install folder holding the
# settings of install/ (pointed at the SQL Server stand-in on port $SQL_PORT), the sample service
# pack (stubs/samples/ServicePack) as its ServicePack folder, and the registry values a finished
# setup leaves (InstallPath, InstallProcess "Completed") in a Mono file-backed registry, with the
# programs of install/Bin in its Bin folder; then gives registration_master its one row at version
# 3040 with a registration of ANOTHER system (its system ID is not this machine's, so it passes no
# check: the start-up's system ID check fails and goes to the licence surrender, which the CRM
# stand-in refuses). SetupConfig.ini says WebHostServer=1, the web-host install, whose start-up
# skips the local SQL service checks (ServiceController is not implemented under Mono). client/ is a
# client install of this server (IsServer=0, WebHostServer=0, the same service pack) for a second
# start (mServer <folder>/client) while the server's ServicePack holds the maintenance lock.
# Usage: SQL_PORT=14330 CRM_PORT=8095 stubs/samples/servicepack-try.sh [folder]   (prints the exports to use)
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
dir=${1:-/tmp/sp-try}
port=${SQL_PORT:-14330}
crm=${CRM_PORT:-8095}
rm -rf "$dir"
mkdir -p "$dir/ServicePack" "$dir/Bin" "$dir/registry/LocalMachine/software/calleriasoft"
sed -e "s/^SqlPort=.*/SqlPort=$port/" -e "s#^ServerURL=.*#ServerURL=http://127.0.0.1:$crm/#" "$root/install/Config.ini" > "$dir/Config.ini"
sed "s/^WebHostServer=.*/WebHostServer=1/" "$root/install/SetupConfig.ini" > "$dir/SetupConfig.ini"
cp -r "$root/install/Bin/." "$dir/Bin/"
cp -r "$root/stubs/samples/ServicePack/." "$dir/ServicePack/"
mkdir -p "$dir/client"
sed "s/^IsServer=.*/IsServer=0/" "$dir/Config.ini" > "$dir/client/Config.ini"
cp "$root/install/SetupConfig.ini" "$dir/client/"
cp -r "$dir/ServicePack" "$dir/client/"
cat > "$dir/registry/LocalMachine/software/calleriasoft/values.xml" <<EOF
<values>
<value name="InstallPath" type="string">$dir</value>
<value name="InstallProcess" type="string">TFXui4nv/KWoan+JKZ3tHA==</value>
</values>
EOF
cat > "$dir/seed.csx" <<EOF
var c = new System.Data.SqlClient.SqlConnection("Data Source=127.0.0.1,$port;Initial Catalog=calleria;User ID=sa;Password=Calleria@123");
c.Open();
var cmd = new System.Data.SqlClient.SqlCommand("if object_id('service_pack_sample') is not null drop table service_pack_sample; delete from registration_master; insert into registration_master (rm_regstatus, rm_data, rm_customerid, rm_version) values ('Completed', @data, 1, 3040)", c);
cmd.Parameters.AddWithValue("@data", Calleria.Activation.CryptoEngineForLicense.Encrypt("{\\"SecureId\\":\\"ANOTHER-SYSTEM\\",\\"CustomerId\\":1,\\"CRMCategoryID\\":2,\\"CompanyName\\":\\"Sample Try\\"}"));
cmd.ExecuteNonQuery();
c.Close();
EOF
csharp -r:System.Data -r:"$dir/Bin/Calleria.Common.dll" "$dir/seed.csx" > /dev/null
rm "$dir/seed.csx"
echo "export MONO_REGISTRY_PATH=$dir/registry MONO_IOMAP=all"
