#!/usr/bin/env bash
# Builds everything and runs all tests, starting what the tests need and stopping it afterwards:
# the back-end server stand-in, the site (scripts/site.sh) and slapd (tests/ldap), all on 127.0.0.1.
set -u
cd "$(dirname "$0")/.."
run=/tmp/talrefen-slapd

dotnet build TalreFen.sln || exit 1

mono stubs/AppServer/bin/Debug/net48/AppServer.exe stubs/data > /tmp/appserver.log 2>&1 &
server=$!
rm -rf $run && mkdir -p $run/data $run/eventlog
(cd tests/ldap && slapd -f slapd.conf -h ldap://127.0.0.1:10389/) || exit 1
trap 'kill $server $(cat $run/slapd.pid) 2>/dev/null; bash scripts/site.sh stop' EXIT
bash scripts/site.sh || exit 1
for i in $(seq 1 50); do grep -q ready /tmp/appserver.log && break; sleep 0.2; done
for i in $(seq 1 50); do ldapadd -x -H ldap://127.0.0.1:10389 -D cn=admin,dc=example,dc=test -w adminpass \
    -f tests/ldap/directory.ldif > /dev/null 2>&1 && break; sleep 0.2; done

# Mono's LDAP client aborts its reader thread when a connection closes, and now and then that takes the whole
# test host down (about one run in fifteen, seen only with the directory tests): a run that ends that way,
# and only that way, runs again; only the last run's output is shown, so that its counts are the ones read
for try in 1 2 3; do
    MONO_EVENTLOG_TYPE=local:$run/eventlog dotnet test TalreFen.sln --no-build > $run/test.log 2>&1
    status=$?
    grep -q "Test host process crashed" $run/test.log || break
    echo "the test host crashed; running the tests again"
done
cat $run/test.log
exit $status
