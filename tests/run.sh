#!/bin/bash
# Starts the site as ./start does, tests its jobs with curl, and stops what it started.
cd "$(dirname "$0")/.."
./start > /tmp/gameportal-start.log 2>&1 &
started=$!
trap 'kill $started; wait $started' EXIT
until curl -sf -o /dev/null 127.0.0.1:8080/; do
  kill -0 $started 2> /dev/null || { tail -20 /tmp/gameportal-start.log; echo "0 passed, 1 failed"; exit 1; }
  sleep 2
done
rm -f /tmp/gameportal-*.jar
site=http://127.0.0.1:8080 jar=user passed=0 failed=0
get() { curl -s -b /tmp/gameportal-$jar.jar -c /tmp/gameportal-$jar.jar "$site$@"; }
moved() { get "$@" -o /dev/null -w '%{redirect_url}'; }
check() { if [ $? = 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }
name=player$$ pass=secret$$ addr=player$$@mail.example

[ "$(get / | grep -c -E '(Street|Galaxy|Storm|Rally) Racer|Chess Club')" = 5 ]; check "the home page lists the games"
[ "$(moved /Home/SignUp1 -d "name=$name&pass=$pass&addr=$addr&cpu=2&ram=2&gpu=2")" = $site/Home/Login ] &&
  get /Home/Login1 -d "name=$name&pass=$pass" -L | grep -q "Log out</a> $name"; check "sign up, then log in"
[ "$(get "/Home/CheckAvailability?uname=$name")$(get "/Home/CheckAvailability?uname=x$name")" = falsetrue ]; check "a taken name is not available"
[ "$(jar=guest moved /Home/Login1 -d "name=$name&pass=wrong")" = $site/Home/Login ]; check "a wrong password returns to Login"
[ "$(jar=guest moved /Admin/Index)" = $site/Home/Login ] &&
  jar=admin get /Home/Login1 -d "name=admin&pass=admin123" -L | grep -q "Signed in as admin"; check "only the admin reaches Admin/Index"
get /Home/EditUser1 -d "Name=$name&Pass=$pass&Addr=new$addr&CPU=2&Ram=2&GPU=2" | grep -q Saved &&
  get /Home/EditUser | grep -q "value=\"new$addr\""; check "EditUser shows the changed profile"
addr=new$addr

[ "$(jar=guest get /Home/Search -d Search=Racer | grep -c Racer)" = 4 ]; check "a search signed out finds by name"
[ "$(get /Home/Search -d Search=Racer | grep -o '[A-Za-z]* Racer<')" = "Street Racer<" ]; check "a search signed in leaves out the games above the user's levels"
get /Home/AddToFavs1 -d Gid=5 > /dev/null && get /Home/Favs | grep -q "Chess Club" &&
  get "/Home/AddToFavs?Gid=5" | grep -q 'name="Gid2"'; check "a favourite is in Favs and its page can remove it"
get /Home/RemoveFav -d Gid2=5 | grep -q 'name="Gid"' && ! get /Home/Favs | grep -q "Chess Club"; check "RemoveFav takes it out of Favs"
get /Home/AddToFavs1 -d Gid=5 > /dev/null; [ "$(moved "/Home/RemoveFav1?Gid2=5")" = $site/Home/Favs ] &&
  ! get /Home/Favs | grep -q "Chess Club"; check "RemoveFav1 takes it out of Favs"
get /Home/Requesting1 -d "Name=Moon Racer $$" > /dev/null
python3 -c "import json, sys; data = json.load(open('src/App_Data/Database1Entities1.json'))
uid = [u['Id'] for u in data['Users'] if u['Name'] == '$name'][0]
sys.exit(not any(r == {'Id': r['Id'], 'Uid': uid, 'Name': 'Moon Racer $$'} for r in data['Requests']))"; check "a request is stored with the user's Id"
get /Home/LogOut > /dev/null; [ "$(moved /Home/Favs)" = $site/Home/Login ]; check "LogOut ends the session"

get /Home/ForgetPass1 -d "name=$name" | grep -q "Email sent" && pass=$(grep -rl "^To: .*<$addr>" mail/new | xargs -r tail -qn1) &&
  ! grep -qF "\"$pass\"" src/App_Data/Database1Entities1.json &&
  get /Home/Login1 --data-urlencode "name=$name" --data-urlencode "pass=$pass" -L | grep -q "Log out</a> $name"; check "ForgetPass1 mails a new password and stores only its hash"
get /Home/ForgetPass1 -d "name=x$name" | grep -q "Email not sent"; check "ForgetPass1 for an unknown name sends nothing"
get /Home/Contacts1 -d "name=Ann $$&email=ann$$@mail.example&message=Hello $$" | grep -q "Feedback sent" &&
  grep -rl "^Message :" mail/new | xargs -r grep -l "^Hello $$" | xargs -r grep -l "^To: .*portal@mail.example" |
  xargs -r grep -l "^Name : Ann $$" | xargs -r grep -q "^Email : ann$$@mail.example"; check "Contacts1 mails the feedback to the portal"
get /Home/About | grep -q "Your application description page."; check "About shows its message"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
