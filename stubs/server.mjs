// Stand-in for the game's server: serves one plain page on 127.0.0.1 at $TAILTURN_PC_PORT,
// prints its URL as its first line once it listens, and with --parent-stdin exits when its
// standard input closes.
import http from "node:http";

const port = Number(process.env.TAILTURN_PC_PORT);
const server = http.createServer((request, response) => {
  response.writeHead(200, { "Content-Type": "text/plain; charset=utf-8" });
  response.end("TailTurnRacing stand-in server on port " + port + "\n");
});
server.listen(port, "127.0.0.1", () => console.log(`http://127.0.0.1:${port}/`));

if (process.argv.includes("--parent-stdin")) {
  process.stdin.on("end", () => process.exit(0));
  process.stdin.resume();
}
