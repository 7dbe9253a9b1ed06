#!/bin/bash
# Starts EasyLeave with ./run.sh and does each job through its pages with curl, as a browser would.
cd "$(dirname "$0")/.."
mkdir -p run
setsid ./run.sh > run/test.log 2>&1 &
server=$!
trap 'kill -- -$server' EXIT
B=http://127.0.0.1:8080 mail=src/EasyLeave/App_Data/mail/new passed=0 failed=0
for i in $(seq 150); do curl -sf -o /dev/null $B/ && break; sleep 2; done
get() { curl -s -m 120 "$B$1"; }
post() { url=$1; shift; curl -s -m 120 -o /dev/null -w '%{redirect_url}' "${@/#/-d}" "$B$url"; }
check() {
    if grep -q -- "$2" <<< "$3"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}

check "login page" 'name="pass"' "$(get /)"
check "wrong login page" "Wrong user name or password" "$(get /Home/f)"
check "admin logs in" "/Admin/Admin$" "$(post /Home/login email=admin pass=admin)"
check "wrong password" "/Home/f$" "$(post /Home/login email=admin pass=wrong)"
check "admin menu" "/Admin/Viewreqs" "$(get /Admin/Admin)"
u=emp$$$RANDOM
post /Admin/Addemp username=$u pass=pw email=$u@easyleave.example > /dev/null
home=$(post /Home/login email=$u pass=pw)
id=${home##*/}
check "added employee logs in" "/Home/Home/[0-9][0-9]*$" "$home"
check "search finds the employee" "\"username\":\"$u\"" "$(get "/Admin/SearchUsers?name=$u")"
check "search finds no unknown user" "^$" "$(get "/Admin/SearchUsers?name=no-$u")"
check "employee home" "Welcome $u" "$(get /Home/Home/$id)"
for month in 01 02 03; do post /Home/Reqs Id=$id fromdate=2027-$month-04 todate=2027-$month-06 > /dev/null; done
check "request is pending" "2027-01-04</td><td>2027-01-06</td><td>Pending" "$(get /Home/Requests/$id)"
check "admin sees pending request" "$u" "$(get /Admin/Viewreqs)"
reqs=($(get /Home/Ler/$id | grep -o 'cafeId" value="[0-9]*' | grep -o '[0-9]*$'))
post /Home/Editreq cafeId=${reqs[0]} fromdate=2027-01-05 todate=2027-01-07 > /dev/null
check "edit request" 'value="2027-01-07"' "$(get /Home/Ler/$id)"
get "/Home/Del?requestId=${reqs[2]}&Id=$id" > /dev/null
check "delete request" "^2$" "$(get /Home/Ler/$id | grep -c cafeId)"
post /Admin/Acc cafeId=${reqs[0]} from=2027-01-05 to=2027-01-09 > /dev/null
get "/Admin/Rej?requestId=${reqs[1]}&Id=$id" > /dev/null
mails=$(grep -l "To: $u@" $mail/* | xargs cat)
check "accept mail" "accepted from 2027-01-05 to 2027-01-09" "$mails"
check "reject mail" "has been rejected" "$mails"
check "accepted" "2027-01-05</td><td>2027-01-07</td><td>Accepted" "$(get /Home/Requests/$id)"
check "rejected" "2027-02-04</td><td>2027-02-06</td><td>Rejected" "$(get /Home/Requests/$id)"
check "my leaves" "2027-01-05</td><td>2027-01-09" "$(get /Home/La/$id)"
post /Admin/Editemp cafeId=$id username=$u pass=pw email=$u@new.example > /dev/null
check "edited employee listed" "value=\"$u@new.example\"" "$(get /Admin/Viewemps)"
check "my details" "Mail: $u@new.example" "$(get /Home/H/$id)"
for page in /Home/Lr/$id /Home/Admin /Admin/Emps /Home/Add /Home/Views; do
    check "$page opens" "^200$" "$(curl -s -m 120 -o /dev/null -w '%{http_code}' $B$page)"
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
