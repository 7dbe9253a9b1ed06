#!/bin/bash
# Starts EasyLeave with ./run.sh and does each job through its pages with curl, as a browser would.
cd "$(dirname "$0")/.."
mkdir -p run
rm -f run/*.jar
setsid ./run.sh > run/test.log 2>&1 &
server=$!
trap 'kill -- -$server' EXIT
B=http://127.0.0.1:8080 mail=src/EasyLeave/App_Data/mail/new passed=0 failed=0
for i in $(seq 150); do curl -sf -o /dev/null $B/ && break; sleep 2; done
# Each visitor keeps its own cookies: as=admin or as=emp.
get() { curl -s -m 120 -b run/$as.jar -c run/$as.jar "${@:2}" "$B$1"; }
post() { url=$1; shift; get "$url" -o /dev/null -w '%{redirect_url}' "${@/#/-d}"; }
token() { grep -o 'Token" type="hidden" value="[^"]*' <<< "$1" | head -1 | sed 's/.*"//'; }
check() {
    if grep -q -- "$2" <<< "$3"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}

as=anon
check "login page" 'name="pass"' "$(get /)"
check "wrong login page" "Wrong user name or password" "$(get /Home/f)"
check "admin pages need the admin" "/$" "$(post /Admin/Viewemps)"
check "employee list needs the admin" "/$" "$(post /Home/Views)"
as=admin
check "admin logs in" "/Admin/Admin$" "$(post /Home/login username=admin pass=admin)"
check "wrong password" "/Home/f$" "$(post /Home/login username=admin pass=wrong)"
check "admin menu" "/Admin/Viewreqs" "$(get /Admin/Admin)"
u=emp$$$RANDOM
post /Admin/Addemp username=$u pass=pw email=$u@easyleave.example > /dev/null
home=$(as=emp post /Home/login username=$u pass=pw)
id=${home##*/}
check "added employee logs in" "/Home/Home/[0-9][0-9]*$" "$home"
check "search finds the employee, without password" "^{\"Id\":$id,\"username\":\"$u\",\"role\":\"user\",\"email\":\"$u@easyleave.example\"}$" "$(get "/Admin/SearchUsers?name=$u")"
check "search finds no unknown user" "^$" "$(get "/Admin/SearchUsers?name=no-$u")"
as=emp
check "no other user's page" "/$" "$(post /Home/H/1)"
check "no request for another user" "/$" "$(post /Home/Reqs Id=1 fromdate=2027-01-04 todate=2027-01-06)"
check "employee home" "Welcome $u" "$(get /Home/Home/$id)"
for month in 01 02 03; do post /Home/Reqs Id=$id fromdate=2027-$month-04 todate=2027-$month-06 > /dev/null; done
check "request is pending" "2027-01-04</td><td>2027-01-06</td><td>Pending" "$(get /Home/Requests/$id)"
check "admin sees pending request" "$u" "$(as=admin get /Admin/Viewreqs)"
ler=$(get /Home/Ler/$id)
reqs=($(grep -o 'requestId" value="[0-9]*' <<< "$ler" | grep -o '[0-9]*$'))
check "edit request keeps the user out of the URL" "/Home/Ler/$id$" "$(post /Home/Editreq requestId=${reqs[0]} fromdate=2027-01-05 todate=2027-01-07)"
check "edit request" 'value="2027-01-07"' "$(get /Home/Ler/$id)"
get "/Home/Del?requestId=${reqs[2]}&Id=$id" > /dev/null
check "no delete by link" "^3$" "$(get /Home/Ler/$id | grep -c requestId)"
post /Home/Del requestId=${reqs[2]} Id=$id __RequestVerificationToken=$(token "$ler") > /dev/null
check "delete request" "^2$" "$(get /Home/Ler/$id | grep -c requestId)"
as=admin
post /Admin/Acc requestId=${reqs[0]} from=2027-01-05 to=2027-01-09 > /dev/null
post /Admin/Rej requestId=${reqs[1]} Id=$id __RequestVerificationToken=$(token "$(get /Admin/Viewreqs)") > /dev/null
get "/Admin/Rej?requestId=${reqs[0]}&Id=$id" > /dev/null # a link rejects nothing: still accepted below
mails=$(grep -l "To: $u@" $mail/* | xargs cat)
check "accept mail" "accepted from 2027-01-05 to 2027-01-09" "$mails"
check "reject mail" "has been rejected" "$mails"
as=emp
check "accepted" "2027-01-05</td><td>2027-01-07</td><td>Accepted" "$(get /Home/Requests/$id)"
check "rejected" "2027-02-04</td><td>2027-02-06</td><td>Rejected" "$(get /Home/Requests/$id)"
check "my leaves" "2027-01-05</td><td>2027-01-09" "$(get /Home/La/$id)"
as=admin post /Admin/Editemp Id=$id username=$u pass=pw email=$u@new.example > /dev/null
check "edited employee listed" "value=\"$u@new.example\"" "$(as=admin get /Admin/Viewemps)"
check "my details" "Mail: $u@new.example" "$(get /Home/H/$id)"
as=admin
for page in /Home/Lr/$id /Home/Admin /Admin/Emps /Home/Add /Home/Views; do
    check "$page opens" "^200$" "$(get $page -o /dev/null -w '%{http_code}')"
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
