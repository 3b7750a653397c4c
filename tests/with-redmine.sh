#!/bin/sh
# Test helper: installs Redmine from Debian's packages when missing, starts it on 127.0.0.1 when
# nothing answers there yet, turns its REST API on, makes the data the tests use, and then runs
# the given command with REDMINE_URL and REDMINE_KEY (the admin's API key) in its environment.
# The server keeps running afterwards. Usage: tests/with-redmine.sh dotnet test tests
set -e
url="http://127.0.0.1:${REDMINE_PORT:-3000}"
if ! dpkg -s redmine redmine-sqlite thin >/dev/null 2>&1; then
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q redmine redmine-sqlite thin
fi
redmine() { (cd /usr/share/redmine && ruby bin/rails "$@" -e production); }
# A lock file made before thin was installed hides it from Redmine's Gemfile: make it again.
grep -q '^    thin ' /usr/share/redmine/Gemfile.lock ||
	{ rm -f /var/lib/redmine/Gemfile.lock; (cd /usr/share/redmine && bundle lock --local); }
if ! curl -sf "$url/projects.json" >/dev/null; then
	redmine server -b 127.0.0.1 -p "${url##*:}" >/tmp/redmine.log 2>&1 &
	i=0
	until curl -sf "$url/projects.json" >/dev/null; do
		i=$((i + 1)); [ $i -lt 180 ] || { cat /tmp/redmine.log; exit 1; }; sleep 1
	done
fi
key=$(redmine runner '
Setting.rest_api_enabled = "1"
admin = User.find_by_login("admin")
admin.update_column(:must_change_passwd, false)
unless Project.exists?(identifier: "cao-1")
  (1..30).each { |i| Project.create!(name: "CAO project #{i}", identifier: "cao-#{i}", is_public: true) }
  %w(Cables Sensors).each { |n| IssueCategory.create!(project: Project.find_by_identifier("cao-1"), name: n) }
  IssueCustomField.create!(name: "Cell", field_format: "string", is_for_all: true, trackers: Tracker.all)
end
puts admin.api_key' | tail -n 1)
REDMINE_URL="$url" REDMINE_KEY="$key" exec "$@"
