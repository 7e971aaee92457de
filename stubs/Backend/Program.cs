// Stand-in for the MyControlTower web service that "Training by Ralsaro" calls (ws/MyControlTowerService.svc/rest/...
// and WS/Abinitio/...). It starts from a JSON data file (--data FILE), keeps what the app sends, and computes every
// answer from what it holds. Bind it to this machine: --urls http://127.0.0.1:5080
Backend.BackendServer.Build(args).Run();
