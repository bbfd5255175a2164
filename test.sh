#!/usr/bin/env bash
# Builds everything that compiles and runs every test; ends with one line "N passed, N failed".
cd "$(dirname "$0")"
passed=0
failed=0

count() {  # count <passed> <failed>
    passed=$((passed + ${1:-0}))
    failed=$((failed + ${2:-0}))
}

if ! dotnet build Valvoto.slnx -nologo -v:q; then
    echo "build failed"
    echo "$passed passed, $((failed + 1)) failed"
    exit 1
fi

# The reporter is .NET Framework code: its tests run under Mono.
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mono "$runner" ValvotoLauncherReporter/tests/bin/Debug/net48/Reporter.Tests.dll -noshadow 2>&1)
echo "$out"
summary=$(echo "$out" | grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' | tail -1)
if [ -n "$summary" ]; then
    read -r total errors bad skipped <<< "$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
    count $((total - bad - skipped)) $((bad + errors))
else
    count 0 1
fi

# The launcher's classes that touch no WPF or WinForms type are tested under .NET.
out=$(dotnet test Launcher/tests/Launcher.Tests.csproj --no-build 2>&1)
echo "$out"
summary=$(echo "$out" | grep -o 'Failed: *[0-9]*, Passed: *[0-9]*' | tail -1)
if [ -n "$summary" ]; then
    read -r bad good <<< "$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
    count "$good" "$bad"
else
    count 0 1
fi

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
